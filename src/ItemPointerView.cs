/*
 * Places a pointer at a given local position and plays a Spine animation picked by item type,
 * hiding it again on Close.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ItemPointerView : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation _anim;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Show(Vector3 localPos, int itemType)
    {
        gameObject.SetActive(true);
        transform.localPosition = localPos;
        // Restores slots to setup pose so attachments from the previous animation don't carry
        // over.
        _anim.skeleton.SetSlotsToSetupPose();
        switch (itemType)
        {
            case Constants.Item.bomb:
                _anim.AnimationName = "zhishi_zadan";
                break;
            case Constants.Item.bottle:
                _anim.AnimationName = "zhishi";
                break;
            // Other item types keep the animation name set earlier.
            default:
                break;
        }
        // Reinitializes the component so the newly assigned animation name takes effect.
        _anim.Reset();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
