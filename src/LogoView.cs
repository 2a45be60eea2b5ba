/*
 * Runs the splash screen. After a 3 second delay the logo fades to transparent over 0.5 seconds,
 * then the "Main" scene starts loading asynchronously with activation held back. An intro
 * animation plays, and the scene activates when that animation completes or as soon as the player
 * taps or clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LogoView : MonoBehaviour {
	
	private AsyncOperation _sceneLoader;
	
	[SerializeField]
	private Image _logo;
	[SerializeField]
	private SkeletonAnimation _intoAnim;

	void Start () {
	
		_logo.DOColor(new Color(1f, 1f, 1f, 0f), 0.5f).SetDelay(3).OnComplete(OnLogoDisappear);

	}
	
	void Update () {
		if (_sceneLoader != null) {
			// A touch or mouse press skips the intro; _sceneLoader is null until the logo fade
			// ends, so earlier input is ignored.
			if (Input.touchCount > 0 || Input.GetKeyDown(KeyCode.Mouse0)) {
				_sceneLoader.allowSceneActivation = true;
			}
		}
	}
	
	private void OnLogoDisappear() {
		_sceneLoader = Application.LoadLevelAsync("Main");
		// Holding activation keeps the loaded scene from replacing this one before the intro
		// finishes.
		_sceneLoader.allowSceneActivation = false;

		_logo.gameObject.SetActive(false);
		_intoAnim.gameObject.SetActive(true);

		_intoAnim.state.Complete += (intoState, intoTrackIndex, intoLoopCount) => {
			_intoAnim.gameObject.SetActive(false);
			_sceneLoader.allowSceneActivation = true;
		};
	}
}
