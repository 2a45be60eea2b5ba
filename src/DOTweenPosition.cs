/*
 * Tweens local position from one point to another whenever the component is enabled, replaying on
 * completion when loop is set and otherwise disabling itself.
 */
using DG.Tweening;
using UnityEngine;

public class DOTweenPosition : MonoBehaviour
{
    public Vector3 from;
    public Vector3 to;
    public Ease ease = Ease.Linear;
    public float duration;
    public float delay;
    public bool loop;

    Tweener _tweener;

    void OnEnable()
    {
        if (_tweener != null)
            _tweener.Kill (true);

        // Snapping to from first makes every enable start from the same point rather than wherever
        // the last run stopped.
        transform.localPosition = from;

        _tweener = transform.DOLocalMove (to, duration).
            SetEase(ease).SetDelay (delay).OnComplete(OnComplete).SetAutoKill (false);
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
