/// <summary>
/// Yes/no prompt of the prefab BonusQuitConfirmationView: onClose receives true for yes, false for no.
/// </summary>
public class BonusQuitConfirmationView : FirstBonusView {
}
