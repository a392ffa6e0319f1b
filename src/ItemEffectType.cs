// Passive effect kind; names are the config's effect "type".
public enum ItemEffectType
{
	Weapon_Attack, Def, Life, Mana, Critical_Rate, Critical_Damage, Dodge_Rate, Break_Rate, UnBreak_Rate,
	Life_Drain, Mana_Drain
}
