// One day's login gift (Name is null when the gift has none).
public struct LoginGiftStruct
{
	public string Type;
	public int Amount;
	public int Day;
	public string Name;
}
