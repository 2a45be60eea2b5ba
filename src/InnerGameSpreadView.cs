/*
 * Shows a banner for another game chosen from a list fetched over HTTP. Init hides the content and
 * requests the list. For each entry whose valid field is not 0, it reuses a banner PNG cached
 * under the persistent data path or downloads and caches it. Once no download is pending,
 * PrepareImage passes the cached paths to Utils.RandomEnum, loads the returned file into the image
 * and calls onReady. With no cached image it hides the object and calls onClose instead. Show
 * reveals the content and hooks the buttons, and the close button unhooks them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InnerGameSpreadView : MonoBehaviour
{
	public const string INNER_GAMES_DATA_URL = "http://www.ralvolia.com/global/allGameList.json";

	#region UI compoents
	[SerializeField]
	private Image _spreadGameImg;

	[SerializeField]
	private GameObject _content;
	
	[SerializeField]
	private GameObject _btnMoreGame;
	
	[SerializeField]
	private GameObject _btnClose;
	#endregion

	private Texture2D _text2d;

	public Callback onReady;
	
	public Callback onClose;

	private Dictionary<int, string> _imgs = new Dictionary<int, string>();

	// Banner downloads still running; the image is picked once they have all ended.
	private int _loadingImgs;

	public DataService dataService { get { return DataService.GetInstance(); }}
	
	public string LOCAL_IMGS_DOC
	{
		get
		{
			return Application.persistentDataPath + "/" + "innerGamesSpeardImgs"; 
		}
	}

	public string LOCAL_IMGS_DOC_FOR_WWW
	{
		get
		{
			return "file://" + LOCAL_IMGS_DOC;
		}
	}

	public void Init()
	{
		_content.SetActive(false);

		HttpCommunication.GetInstance().Get(INNER_GAMES_DATA_URL, (www) =>
		{
			// A failed request or an answer that is not JSON leaves no list.
			var parsedData = string.IsNullOrEmpty(www.error) ? www.text.hashtableFromJson() : null;
			if (parsedData == null)
			{
				PrepareImage();
				return;
			}

			// The reply must hold a "gamelist" array whose items carry valid, id, name, img and
			// url fields.
			var gamesData = parsedData["gamelist"] as ArrayList;

			for (int i = 0, cnt = gamesData.Count; i < cnt; i++)
			{
				var gameData = gamesData[i] as Hashtable;
				InnerGameVO data = new InnerGameVO();
				// Entries with valid 0 are skipped before their other fields are read.
				data.valid = int.Parse(gameData["valid"].ToString());
				if (data.valid == 0)
					continue;
				data.id = int.Parse(gameData["id"].ToString());
				data.name = gameData["name"].ToString();
				data.img = gameData["img"].ToString();
				data.url = gameData["url"].ToString();
				
				CheckLocalImg(data.id, data.img);
			}

			// If every image was already cached, no download is pending and the image is chosen
			// here. Otherwise the last download to finish chooses it.
			if (_loadingImgs == 0)
				PrepareImage();
		});
	}

	private void CheckLocalImg(int gameId, string url)
	{
		// The file name is the last URL segment, so ".../b/g3.png" gives "g3.png", and two games
		// with the same file name share one cached file.
		var pathArr = url.Split('/');
		var imgName = pathArr[pathArr.Length-1];

		// A repeated id keeps its first entry and starts no second download.
		if (!_imgs.ContainsKey(gameId))
		{
			if (System.IO.File.Exists(LOCAL_IMGS_DOC + "/" + imgName))
			{
				_imgs.Add(gameId, (LOCAL_IMGS_DOC_FOR_WWW + "/" + imgName));
			}
			else
			{
				// The counter is raised before the coroutine starts, so the check at the end of
				// Init sees this download as pending.
				_loadingImgs++;
				StartCoroutine(LoadSpreadImg(gameId, imgName, url));
			}
			
		}
	}

	private IEnumerator LoadSpreadImg(int gameId, string imgName, string url)
	{
		var www = new WWW(url);
		
		yield return www;

		_loadingImgs--;
		// A failed download is not cached, so it is tried again on the next start.
		if (string.IsNullOrEmpty(www.error))
		{
			if (!System.IO.Directory.Exists(LOCAL_IMGS_DOC))
			{
				System.IO.Directory.CreateDirectory(LOCAL_IMGS_DOC);
			}

			var imagePathInSandbox = LOCAL_IMGS_DOC + "/" + imgName;
			var wwwPath = LOCAL_IMGS_DOC_FOR_WWW + "/" + imgName;
	
			// The downloaded texture is re-encoded as PNG whatever its source format.
			System.IO.File.WriteAllBytes(imagePathInSandbox , www.texture.EncodeToPNG());

			_imgs.Add(gameId, wwwPath);
		}

		if (_loadingImgs == 0)
			PrepareImage();
	}

	public void Show()
	{
		_content.SetActive(true);
		
		// Moving the view last among its siblings makes it draw above them.
		transform.SetAsLastSibling();

		// Handlers are added on each Show and removed again in OnBtnCloseClick.
		EventListener.Get(_btnMoreGame).onClick += OnBtnMoreGameClick;

		EventListener.Get(_btnClose).onClick += OnBtnCloseClick;
	}

	private void PrepareImage()
	{
		// With no image the view deactivates itself and reports closing instead of ready.
		if (_imgs.Count == 0)
		{
			Debug.Log("InnerGameView has no img to show");
			gameObject.SetActive(false);
			onClose();
			return;
		}

		var arr = new List<string>(_imgs.Values);
		var imgPath = Utils.RandomEnum(arr.ToArray());

		StartCoroutine(LoadLocalImg(imgPath));
	}

	private IEnumerator LoadLocalImg(string path)
	{
		Debug.Log("Load: "+ path);
		var www = new WWW(path);
		
		yield return www;

		// An error is only logged, and the texture is still applied and onReady still fires.
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError(www.error);
		}
		
		var tex2d = www.texture;
		
		_spreadGameImg.overrideSprite = Sprite.Create(tex2d, new Rect(0, 0, 593, 960), Vector2.zero);

		onReady();
	}
	
	private void OnBtnMoreGameClick(GameObject btn, PointerEventData data)
	{
		Application.OpenURL("http://www.ralvolia.com");
	}

	private void OnBtnCloseClick(GameObject btn, PointerEventData data)
	{
		EventListener.Get(_btnMoreGame).onClick -= OnBtnMoreGameClick;
		
		EventListener.Get(_btnClose).onClick -= OnBtnCloseClick;
		
		_content.SetActive(false);

		onClose();
	}
}
