/// <summary>
/// Asks whether to resume the saved level: the yes/no prompt of FirstBonusView, whose answer
/// (true for yes, false for no) is reported as onSelect.
/// </summary>
public class RestoreBattleStateConfirmationView : FirstBonusView {
    public Callback<bool> onSelect {
        get { return onClose; }
        set { onClose = value; }
    }
}
