/// <summary>
/// Yes/no prompt of the prefab BPGoldCoin300View: onClose receives true for yes, false for no.
/// </summary>
public class BPGoldCoin300View : FirstBonusView {
}
