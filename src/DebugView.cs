/*
 * Shows debug text in a red overlay. Static Show opens the view once through ViewManager and
 * reuses it. Each message is appended on a new line and moved to the front, and it starts a fresh
 * 5-second wait and 1-second fade that clears the text and hides the view.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DebugView : MonoBehaviour {
	[SerializeField] Text _txt;
	
	private static DebugView _instance;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnDestory() {
		_instance = null;
	}

	public static void Show(string str) {
		if (_instance == null) {
			_instance = ViewManager.GetInstance().ShowView(Constants.View.debug).GetComponent<DebugView>();
		}
		_instance.gameObject.SetActive(true);
		_instance.ShowTxt(str);
	}
	public void ShowTxt(string str) {
		transform.SetAsLastSibling();

		if (!string.IsNullOrEmpty(_txt.text)) {
			_txt.text += "\r\n";
		}
		_txt.text += str;
		_txt.color = Color.red;
		_txt.DOKill();
		_txt.DOFade(0f, 1f).SetDelay(5f).OnComplete(()=> {
			_txt.text = string.Empty;
			_instance.gameObject.SetActive(false);
		});
	}
}
