using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Carries every click and drag. Get returns the one listener on an object, so handlers added and
/// removed through it always meet.
/// </summary>
public class EventListener : EventTrigger {
	public delegate void VoidDelegate(GameObject go, PointerEventData data);
	public VoidDelegate onClick;
	public VoidDelegate onDown;
	public VoidDelegate onDrag;

	public static EventListener Get(GameObject go) {
		EventListener listener = go.GetComponent<EventListener>();
		if (listener == null) {
			listener = go.AddComponent<EventListener>();
		}
		return listener;
	}

	public override void OnPointerClick(PointerEventData eventData) {
		if (onClick != null) onClick(gameObject, eventData);
	}

	public override void OnPointerDown(PointerEventData eventData) {
		if (onDown != null) onDown(gameObject, eventData);
	}

	public override void OnDrag(PointerEventData eventData) {
		if (onDrag != null) onDrag(gameObject, eventData);
	}
}
