// Spirit of the Spirits skill: reports touching a target (isTrigger); SCSpirits explodes it and deals the damage.
public class Spirit : Weapon
{
}
