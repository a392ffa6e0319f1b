// One passive effect of an avatar.
public class AvatarEffect
{
	public string Name;
	public ItemEffectType Type;
	public float Value;
}
