// One passive effect of a gear item.
public class ItemEffect
{
	public string Name;
	public ItemEffectType Type;
	public float Value;
	public int Level;
}
