/// <summary>
/// Adds nothing to EwpBasic except an empty public parameterless constructor.
/// </summary>
public class CoopEnemyWeapon : EwpBasic {
    public CoopEnemyWeapon()
    {
    }
}
