/*
 * Plays the round-over effect: one DOTween sequence starts, at time zero, a 2.5 s vortex shrink
 * and a 0.3 s bouncing slide of the text panel, plays the vortex sound, and shows the remaining
 * cells and reward score.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RoundOverView : MonoBehaviour
{
    [SerializeField] private Transform _vortexTF;
    [SerializeField] private Transform _textContainerTF;
    [SerializeField] private Text _rewardScore;
    [SerializeField] private Text _remainCellNum;

    public void Show(int remainCellNum, int rewardScore)
    {
        Sequence sequence = DOTween.Sequence();
        // Start values are set before each tween, so the vortex always shrinks from 100x to zero
        // and the text always rises from y -800 to 0.
        _vortexTF.localScale = new Vector3(100, 100, 1);
        sequence.Insert(0, _vortexTF.DOScale(Vector3.zero, 2.5f).SetEase(Ease.InOutSine));
        _textContainerTF.localPosition = new Vector3(0, -800, 0);
        sequence.Insert(0, _textContainerTF.DOLocalMoveY(0, 0.3f, false).SetEase(Ease.OutBounce));
        SoundManager.GetInstance().PlayVortexSound();

        _rewardScore.text = rewardScore.ToString();
        _remainCellNum.text = remainCellNum.ToString();
    }
}
