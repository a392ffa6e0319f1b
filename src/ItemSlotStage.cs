// Screen an item slot is shown in.
public enum ItemSlotStage
{
	Bag, Shop, Force
}
