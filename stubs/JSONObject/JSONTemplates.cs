// Stands in for JSONObject's JSONTemplates (vector helpers): reads a Vector2 from {"x":..,"y":..}.
using UnityEngine;

public static class JSONTemplates
{
	public static Vector2 ToVector2(JSONObject obj)
	{
		return new Vector2(obj["x"] ? obj["x"].f : 0f, obj["y"] ? obj["y"].f : 0f);
	}
}
