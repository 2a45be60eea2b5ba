/*
 * Collects a nickname for joining the ranking, starting the field with the stored userName.
 * Confirming trims the name and rejects it if empty or listed in the sensitive-words resource. An
 * accepted name is saved, JoinRanking is called and onClose reports true; cancelling reports
 * false.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class JoinRankingConfirmationView : MonoBehaviour
{
	public DataService dataService { get { return DataService.GetInstance (); } }
	public SoundManager soundManager { get { return SoundManager.GetInstance (); } }
	public Callback<bool> onClose;

	/// <summary> 加入排行榜 </summary>
	[SerializeField]
	GameObject _btnYes;
	/// <summary> 取消加入排行榜 </summary>
	[SerializeField]
	GameObject _btnNo;
	/// <summary> 昵称输入框 </summary>
	[SerializeField]
	InputField _inputField;

	/// <summary>
	/// Set in Awake, so GetInstance returns the most recently awakened view, or null before any has
	/// awakened.
	/// </summary>
	static JoinRankingConfirmationView _instance;
	static Dictionary<string,int> _sensitiveWords;

	void Awake ()
	{
		_instance = this;
	}

	void Start ()
	{
		Show ();
	}

	public void Show ()
	{
		EventListener.Get (_btnYes).onClick = (go,data)=>{ 
			Submit(); 
			this.soundManager.PlayBtn2Sound();
		};
		EventListener.Get (_btnNo).onClick = (go,data)=>{ 
			onClose.Invoke(false); 
			this.soundManager.PlayBtn2Sound();
		};

		this._inputField.text = this.dataService.userName;

		// The word list is parsed once per run and shared by every instance through the static
		// field; duplicate entries keep the index of their first appearance.
		if(_sensitiveWords == null){
			var wordsAsset = Resources.Load<TextAsset> ("Data/sensitivewords");

			// 把所有违禁词添加到词典里面
			string[] sensitiveWords = wordsAsset.text.Split (',');
			_sensitiveWords = new Dictionary<string, int> ();
			for (int i = 0; i < sensitiveWords.Length; ++i) {
				if (!_sensitiveWords.ContainsKey (sensitiveWords [i]))
					_sensitiveWords.Add (sensitiveWords [i], i);
			}
		}
	}



	void Submit ()
	{
		var userName = this._inputField.text.Trim(); 

		if(this._inputField.text.Trim().Length == 0){
			Debug.LogError ("User name cant be empty");
			return;
		}

		// Only an exact match of the whole trimmed name is rejected, and a rejection just logs an
		// error and leaves the view open.
		if(_sensitiveWords.ContainsKey(userName)){
			Debug.LogError ("User name contain sensitive word");
			return;
		}

		this.dataService.userName = userName;

		this.dataService.JoinRanking ();

		onClose.Invoke (true);
	}

	public static JoinRankingConfirmationView GetInstance ()
	{
		return _instance;
	}
}
