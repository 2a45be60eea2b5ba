/*
 * Shows a panel with one button; the first click unsubscribes the handler and calls onClose,
 * leaving the owner to close the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class NewPlayerIntroView : MonoBehaviour
{
    [SerializeField] private GameObject _btn;

    public Callback onClose;

    // Use this for initialization
    void Start()
    {
        EventListener.Get(_btn).onClick += OnButtonClick;
    }

    // Update is called once per frame
    void Update()
    {

    }

    #region buttons  

    void OnButtonClick(GameObject btn, PointerEventData data)
    {
        // Unsubscribing before onClose means later clicks do nothing.
        EventListener.Get(_btn).onClick -= OnButtonClick;
        onClose();
    }  

    #endregion



}
