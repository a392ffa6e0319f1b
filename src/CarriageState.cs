// Escort carriage state.
public enum CarriageState
{
	Walk, Hit, Die
}
