// Boss projectile: only reports the touch (isTrigger); the boss explodes it and deals the damage.
public class WeaponProjectile : Weapon
{
}
