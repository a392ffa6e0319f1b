// Enemy projectile: hits like an enemy weapon; its shooter polls isTrigger to end the flight.
public class EwpProjectile : EwpBasic
{
}
