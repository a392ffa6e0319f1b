using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// File helpers for the config files cached in Application.persistentDataPath.
/// </summary>
public static class Utils {
	/// <summary>
	/// Lower-case hex MD5 of a file in persistentDataPath.
	/// </summary>
	public static string Md5File(string path) {
		using (MD5 md5 = MD5.Create()) {
			StringBuilder hex = new StringBuilder();
			foreach (byte b in md5.ComputeHash(GetPersistentDataFromFile(path))) {
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}

	public static byte[] GetPersistentDataFromFile(string path) {
		return File.ReadAllBytes(Path.Combine(Application.persistentDataPath, path));
	}
}
