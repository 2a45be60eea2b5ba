/// <summary>
/// Purchase indexes of the native payment that are not store money types (1 to 8).
/// </summary>
public class NPIndex {
	public const int INDEX_GAME_EXIT = 9;
}
