/// <summary>
/// Names the three kinds of battle: classic, step and timing.
/// </summary>
public enum BattleType {
	Classic,
	Step,
	Timing,
}
