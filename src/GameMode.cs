// Battle mode; a story stage is set up as Normal, reported as Story, left as StoryTeller/Solo: one mode.
public enum GameMode
{
	Normal, Story = Normal, StoryTeller = Normal, Solo = Normal, Coop, Arena
}
