using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A short text prompt: Show(id) shows the preset message of that id and hides it after a moment.
/// </summary>
public class TextPrompt : MonoBehaviour {
	[SerializeField] private Text _txt;

	// 2: not enough support points to exchange
	private static readonly string[] TEXTS = { "", "", "支持点不足30点，无法兑换钻石" };

	public void Show(int txtType) {
		gameObject.SetActive(true);
		transform.SetAsLastSibling();
		_txt.text = TEXTS[txtType];
		_txt.DOKill();
		_txt.color = Color.white;
		_txt.DOFade(0f, 0.5f).SetDelay(2f).OnComplete(() => {
			gameObject.SetActive(false);
		});
	}
}
