/*
 * Tweens the background left by one step on each call, then calls back.
 */
using UnityEngine;
using DG.Tweening;

public class ScrollBgController : MonoBehaviour
{
    [SerializeField]
    private float _stepOffset = 640;

    private int _currStep;

    private float _startPos;

    void Start()
    {
        _startPos = transform.localPosition.x;
    }

    public void ScrollStep(Callback callback)
    {
        float endValue = transform.localPosition.x - _stepOffset;
        // On the third call and every third call after it, the object snaps to its start and moves
        // one step past it. With start 0 and offset 640, the first three calls end at -640, -1280
        // and then -640.
        if ((_currStep % 3) == 2)
        {
            endValue = _startPos - _stepOffset;
            transform.localPosition = new Vector3(_startPos, transform.localPosition.y, transform.localPosition.z);
        }

        _currStep++;
        transform.DOLocalMoveX(endValue, 1f).OnComplete(delegate()
        {
            callback();
        });
    }
}
