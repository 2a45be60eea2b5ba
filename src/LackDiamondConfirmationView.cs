/// <summary>
/// Yes/no prompt of the prefab LackDiamondConfirmationView: onClose receives true for yes, false for no.
/// </summary>
public class LackDiamondConfirmationView : FirstBonusView {
}
