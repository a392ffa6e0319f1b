// Hero projectile (witch orb): only reports the touch (isTrigger); WitchController explodes it and deals the damage.
public class PwpProjectile : Weapon
{
}
