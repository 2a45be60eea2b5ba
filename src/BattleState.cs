/// <summary>
/// Lists the phases a battle moves through, from Idile to RoundEnd.
/// </summary>
public enum BattleState {
	Idile,
	RoundStart,
	Burst,
	BombPrepare,
	MagicStickPrepare,
	RoundEnd,
}
