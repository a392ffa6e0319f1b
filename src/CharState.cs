// Character action state.
public enum CharState
{
	Idle, Walk, Run, Attack, Skill, PreSkill, AfterSkill, GetHit, Dead, Slide
}
