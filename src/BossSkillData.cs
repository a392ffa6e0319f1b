// One boss skill's config (boss.bin "skills"), shared by every level of that boss.
public class BossSkillData
{
	public string Name;
	public float Duration;
	public float Cooldown;
	public float SpeedMovement;
	public float SpeedAttack;
	public float Damage;
	public string Type;
}
