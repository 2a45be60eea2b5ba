/*
 * Uses the same enable-driven pattern as the position tween, but on local Euler angles, with
 * rotateMode choosing how the angles are interpolated.
 */
using DG.Tweening;
using UnityEngine;

public class DOTweenRotation : MonoBehaviour
{
    public Vector3 from;
    public Vector3 to;

    public Ease ease = Ease.Linear;
    /// <summary>
    /// FastBeyond360 allows rotation past a full turn, so a to of (0, 720, 0) spins twice.
    /// </summary>
    public RotateMode rotateMode = RotateMode.FastBeyond360;
    public float duration;
    public float delay;
    public bool loop;

    Tweener _tweener;

    void OnEnable()
    {
        if (_tweener != null)
            _tweener.Kill (true);

        transform.localEulerAngles = from;

        _tweener = transform.DOLocalRotate (to, duration, rotateMode).SetEase(ease).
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
