/*
 * Slides a dialog in from the right, shows its content once the slide finishes, and reports a
 * close-button click through onClose.
 */
using UnityEngine;
using DG.Tweening;

public class AllRoundsPassView : MonoBehaviour 
{
    [SerializeField]
    private Transform _dialogureTF;

    [SerializeField]
    private GameObject _content;

    [SerializeField]
    private GameObject btnClose;

    public Callback onClose;

    void Start()
    {
        Show();
    }

    public void Show()
    {
        _dialogureTF.localPosition = new Vector3(1000, _dialogureTF.localPosition.y, _dialogureTF.localPosition.z);
        _content.SetActive(false);
        _dialogureTF.DOLocalMoveX(0, 0.5f).OnComplete(delegate ()
        {
            _content.SetActive(true);
        });
        EventListener.Get(btnClose).onClick += OnButtonCloseClick;
    }

    void OnButtonCloseClick(GameObject btn, UnityEngine.EventSystems.PointerEventData data)
    {
        // Removing the handler before invoking onClose lets one click fire onClose only once, even
        // if the owner closes the view inside the callback.
        EventListener.Get(btnClose).onClick -= OnButtonCloseClick;
        onClose();
    }
}
