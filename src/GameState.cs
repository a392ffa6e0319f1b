// State of a running battle.
public enum GameState
{
	Begin, Running, Win, Lose, TutorialRunning
}
