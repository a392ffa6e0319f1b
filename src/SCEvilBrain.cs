/// <summary>
/// They are all twins.
/// </summary>
public class SCEvilBrain : SCLionHeart {

}
