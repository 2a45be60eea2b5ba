// Stand-in for DOTween Pro's DOTweenAnimation component (DG.Tweening), a Unity plug-in absent here.
using UnityEngine;

namespace DG.Tweening
{
    // The tween comes from the inspector (prefab) fields; it is made in Start, or earlier on the first
    // call that needs it. Like the real one it targets the GameObject and, once killed, calls do nothing.
    public class DOTweenAnimation : MonoBehaviour
    {
        public string animationType = "LocalMove";  // LocalMove, Scale
        public Vector3 endValueV3;
        public float duration = 1;
        public bool autoPlay = true;
        public bool autoKill = true;

        Tween _tween;
        bool _created;

        void Start() { Live(); }

        Tween Live() {
            if (!_created) {
                _created = true;
                Tweener tw;
                Transform tr = transform;
                switch (animationType) {
                    case "Scale": tw = tr.DOScale(endValueV3, duration); break;
                    default: tw = tr.DOLocalMove(endValueV3, duration); break;
                }
                tw.target = gameObject;
                tw.SetAutoKill(autoKill);
                tw.playing = autoPlay;
                _tween = tw;
            }
            return _tween != null && _tween.active ? _tween : null;
        }

        public void DOPlay() { var t = Live(); if (t != null) t.DoPlay(); }
        public void DOPlayForward() { var t = Live(); if (t != null) t.PlayForward(); }
        public void DOPlayBackwards() { var t = Live(); if (t != null) t.PlayBackwards(); }
        public void DORestart(bool fromHere = false) { var t = Live(); if (t != null) t.Restart(); }
        public void DOKill() { var t = Live(); if (t != null) t.Kill(); _tween = null; }
    }
}
