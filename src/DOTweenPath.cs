/*
 * Moves the transform along local-space waypoints with DOTween each time the component is enabled;
 * when the tween completes it either restarts it or disables the component.
 */
using DG.Tweening;
using UnityEngine;

public class DOTweenPath : MonoBehaviour
{
    public Vector3[] path;
    public PathType pathType;
    public PathMode pathMode = PathMode.Full3D;
    public Ease ease = Ease.Linear;
    public float duration;
    public float delay;
    public bool loop;

    Tweener _tweener;

    void OnEnable()
    {
        if (_tweener != null)
            _tweener.Kill (true);

        // Auto-kill is off so the finished tween stays alive and OnComplete can call Restart on
        // it.
        _tweener = transform.DOLocalPath(path, duration, pathType, pathMode).SetEase(ease).
            SetDelay (delay).OnComplete(OnComplete).SetAutoKill (false);
    }

    void OnComplete()
    {
        if (loop) {
            _tweener.Restart ();
        } else {
            enabled = false;
            _tweener.Kill (true);
        }
    }
}
