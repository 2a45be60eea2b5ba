/*
 * Drives one piece on the cell grid, drawn first as a static sprite and later as a Spine skeleton.
 * Grid positions are packed as column * 10 + row; the Move overloads unpack them, snap to the
 * start cell and tween at 0.1 seconds per cell. Rest readies a piece for a cell, PlayOpeningAnim
 * drops it into place and then swaps the sprite for the skeleton, and PlayDisposeAnim plays the
 * select and revert clips before hiding it. Clip names are built from the piece's type and cached
 * in a dictionary shared by all instances.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Collections;
using Spine;
using UnityEngine.UI;
using DG.Tweening;

public class CellElf : MonoBehaviour
{
    /// <summary>
    /// COMMON also serves as the action number for the idle clip, so idle names end in 1.
    /// </summary>
    private const int ELF_ANIM_TYPE_COMMON = 1;
    private const int ELF_ANIM_TYPE_LOOKING = 2;
    private const int ELF_ANIM_TYPE_LOOKING_REVERT = 3;
    private const int ELF_ANIM_TYPE_SELECT = 4;
    
    [SerializeField]
    private SkeletonAnimation _animation;

    [SerializeField]
    private Image _img;

    private int _type;

    /// <summary>
    /// Keys pack animType, cellType, actionType and directionType in decimal, so animType 2,
    /// cellType 3 and direction 5 give 2030005; keys stay distinct while each lower part is under
    /// 100.
    /// </summary>
    private static Dictionary<int, string> _animNameDic = new Dictionary<int, string>();

    private MeshRenderer _meshRender;

    /// <summary>
    /// -1 marks a piece with no grid cell, and Dispose restores it.
    /// </summary>
    private int _pos = -1;

    /// <summary>
    /// Readies the piece for a cell: the opaque sprite shows until the opening animation completes,
    /// the skeleton stays hidden, and the object is renamed to its packed position.
    /// </summary>
    public void Rest(int type, int pos)
    {
        this._type = type;
        this._pos = pos;

        _img.sprite = CellElfManager.GetInstance().GetCellSpriteByType(_type);
        _img.color = new Color(1f, 1f, 1f, 1f);
        _animation.gameObject.SetActive(false);
        this.orderInLayer = -1; 
        transform.localScale = Vector3.one;
        this.name = pos.ToString();
        gameObject.SetActive(true);
    }

    public void Move(int startPos, int destPos, float delay, Ease ease)
    {
        // Unpacks column and row; for example, 37 gives column 3 and row 7. The packing needs rows
        // within 0 to 9.
        int startPosX = Mathf.FloorToInt(startPos / 10f);
        int startPosY = startPos % 10;
        int destPosX = Mathf.FloorToInt(destPos / 10f);
        int destPosY = destPos % 10;
        Move(startPosX, startPosY, destPosX, destPosY, delay, ease);
    }

    public void Move(int destPos)
    {
        Move(this._pos, destPos, 0, Ease.InExpo);
    }

    public void Move(int destPos, Callback callback)
    {
        int startPosX = Mathf.FloorToInt(_pos / 10f);
        int startPosY = _pos % 10;
        int destPosX = Mathf.FloorToInt(destPos / 10f);
        int destPosY = destPos % 10;
        // The callback runs only after both axis tweens have finished.
        StartCoroutine(Move(startPosX, startPosY, destPosX, destPosY, 0, Ease.InExpo, callback));
    }

    private void Move(int startPosX, int startPosY, int destPosX, int destPosY, float delay, Ease ease)
    {
        StartCoroutine(Move(startPosX, startPosY, destPosX, destPosY, delay, ease, null));
    }

    private IEnumerator Move(int startPosX, int startPosY, int destPosX, int destPosY, float delay, Ease ease, Callback callback)
    {
        // Finishing any tween still running on this transform keeps an old move from competing
        // with the new one; then the piece snaps to the start cell and keeps its z.
        DOTween.Complete(transform);
        transform.localPosition = new Vector3(startPosX * Constants.CELL_ELF_WIDTH, startPosY * Constants.CELL_ELF_HEIGHT, transform.localPosition.z);

        Tweener xTween = null;
        Tweener yTween = null;
        if (destPosX != startPosX)
        {
            // The duration is 0.1 seconds per cell crossed, so three columns take 0.3 seconds; an
            // axis that does not change gets no tween.
            xTween = transform.DOLocalMoveX(destPosX * Constants.CELL_ELF_WIDTH, Mathf.Abs(destPosX - startPosX) * 0.1f).SetDelay(delay).SetEase(ease);
        }
        if (destPosY != startPosY)
        {
            yTween = transform.DOLocalMoveY(destPosY * Constants.CELL_ELF_HEIGHT, Mathf.Abs(destPosY - startPosY) * 0.1f).SetDelay(delay).SetEase(ease);
        }
        // _pos takes the destination at once, before the tweens finish, so pos already reads the
        // target cell during the motion.
        this._pos = destPosX * 10 + destPosY;
        if (xTween != null)
        {
            // Both tweens run together, so waiting on x and then on y ends when the longer one
            // ends.
            yield return xTween.WaitForCompletion();
        }
        if (yTween != null)
        {
            yield return yTween.WaitForCompletion();
        }
        if(callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// After a 7-second fall, four bounces follow, each a dip of 0.7, 0.2, 0.1 and 0.05 below the
    /// row's height and then a rise to 1.4, 1.3, 1.2 and 1.1 times it. For row 0 every target is 0,
    /// so the bottom row only falls and squashes.
    /// </summary>
    public void PlayOpeningAnim()
    {
        Tweener subTween = null;
        int column = Mathf.FloorToInt(_pos / 10f);
        int destY = _pos % 10;
        float duration = 7f;
        // The start height is (100 + row) * 10 in local units, not in cell heights.
        transform.localPosition = new Vector3(column * Constants.CELL_ELF_WIDTH, (100 + destY) * 10, transform.localPosition.z);
        Sequence seq = DOTween.Sequence();
        
        Tweener tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT, duration).SetEase(Ease.InCubic);
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT - destY * 0.7f * Constants.CELL_ELF_HEIGHT, 0.1f).SetEase(Ease.OutCubic).OnStart( ()=> 
        {
            // This segment assigns subTween, and each later segment completes the previous scale
            // tween before starting its own, which relies on the segments starting in order. The
            // squash scale is (row + 1) / 10, so row 4 gives 0.5.
            subTween = transform.DOScaleY((destY + 1) / 10f, 0.1f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * 1.4f * Constants.CELL_ELF_HEIGHT, 0.14f).SetEase(Ease.OutCubic).OnStart(()=> 
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1.5f, 0.14f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT, 0.5f).SetEase(Ease.InCubic).OnStart(() => 
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1f, 0.5f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT - destY * 0.2f * Constants.CELL_ELF_HEIGHT, 0.1f).SetEase(Ease.InCubic).OnStart(() => 
        {
            subTween.Complete();
            subTween = transform.DOScaleY((destY + 1) / 10f, 0.1f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * 1.3f * Constants.CELL_ELF_HEIGHT, 0.13f).SetEase(Ease.OutCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1.5f, 0.14f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT, 0.2f).SetEase(Ease.InCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1f, 0.5f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT - destY * 0.1f * Constants.CELL_ELF_HEIGHT, 0.1f).SetEase(Ease.InCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY((destY + 1) / 10f, 0.1f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * 1.2f * Constants.CELL_ELF_HEIGHT, 0.120000005f).SetEase(Ease.OutCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1.2f, 0.120000005f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT, 0.1f).SetEase(Ease.InCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1f, 0.5f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT - destY * 0.05f * Constants.CELL_ELF_HEIGHT, 0.05f).SetEase(Ease.InCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY((destY + 1) / 10f, 0.1f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * 1.1f * Constants.CELL_ELF_HEIGHT, 0.11000001f).SetEase(Ease.OutCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1.1f, 0.11000001f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);
        tween = transform.DOLocalMoveY(destY * Constants.CELL_ELF_HEIGHT, 0.05f).SetEase(Ease.InCubic).OnStart(() =>
        {
            subTween.Complete();
            subTween = transform.DOScaleY(1f, 0.5f).SetEase(Ease.OutCubic);
        });
        seq.Append(tween);

        // Seeding with the column gives every piece in a column the same delay in [0, 0.5)
        // seconds, so a column falls together and the delays repeat from run to run.
        System.Random rand = new System.Random(column);
        float delay = (float)rand.NextDouble() * 0.5f;
        seq.SetDelay(delay);
        seq.OnComplete(OnOpeningAnimComplete);
        seq.Play();
    }

    public void OnOpeningAnimStart()
    {
        int column = Mathf.FloorToInt(_pos / 10f);
        int row = (_pos % 10);
        // Places the piece ten cell heights above its own row, in its column.
        transform.localPosition = new Vector3(column * Constants.CELL_ELF_WIDTH, (10 + row) * Constants.CELL_ELF_HEIGHT, transform.localPosition.z);
    }

    public void OnOpeningAnimComplete()
    {
        // Alpha 0 hides the sprite while its object stays active, and the skeleton takes over.
        _img.color = new Color(1f, 1f, 1f, 0f);
        _animation.gameObject.SetActive(true);
        PlayNormalAnim();
    }

    public Tweener PlayChangeFacadeAnim(int type, float scale, float delay)
    {
        // The type is set first so that every later clip name uses the new type. The returned
        // tweener lets callers chain or wait on the scale change.
        this.type = type;
        Transform t = _animation.transform;
        t.DOComplete();
        return t.DOScale(new Vector3(scale, scale, 1f), 0.5f).SetDelay(delay).OnComplete(OnChangeFacadeAnimComplete);
    }

    private void OnChangeFacadeAnimComplete()
    {
        PlayNormalAnim();
        // Restores the skeleton's resting scale of 100 once the facade tween ends.
        _animation.transform.localScale = Vector3.one * 100f;
    }

    public void PlayNormalAnim()
    {
        PlayIdileAnim();
    }

    private void PlayIdileAnim()
    {
        // The idle clip plays once; Reset applies the new AnimationName.
        _animation.loop = false;
        _animation.AnimationName = GetCommonAnimationName(_type, ELF_ANIM_TYPE_COMMON);
        _animation.Reset();
    }

    public void PlayBlinkAnim(float delay)
    {
        _animation.state.SetAnimation(0, GetCommonAnimationName(_type, ELF_ANIM_TYPE_COMMON), true);
        _animation.state.AddAnimation(0, GetCommonAnimationName(_type, ELF_ANIM_TYPE_LOOKING), false, delay);
    }

    private void OnPlayBlinkAnimComplete(Spine.AnimationState state, int trackIdx, int loopCount)
    {
        _animation.state.Complete -= OnPlayBlinkAnimComplete;
        PlayNormalAnim();
    }

    public void PlayDisposeAnim(float delaySec, Callback callback)
    {
        _animation.state.ClearTracks();
        Spine.Animation selectAnim = _animation.state.Data.skeletonData.FindAnimation(GetSelectAnimName(_type));
        _animation.state.SetAnimation(0, selectAnim, false);
        // The delay includes the select clip's length, so the revert clip begins delaySec after
        // select finishes.
        _animation.state.AddAnimation(0, GetCommonAnimationName(_type, ELF_ANIM_TYPE_LOOKING_REVERT), false, selectAnim.duration + delaySec);

        // Both handlers match on the revert clip's name: its start plays the burst sound, and its
        // end disposes the piece and then runs the callback.
        _animation.state.Start += delegate(Spine.AnimationState state, int trackIndex) 
        {
            if (state.GetCurrent(trackIndex).animation.name == GetCommonAnimationName(_type, ELF_ANIM_TYPE_LOOKING_REVERT))
            {
                SoundManager.GetInstance().PlayBurstCellsSound();
            }   
        };

        _animation.state.End += delegate(Spine.AnimationState state, int trackIndex)
        {
            if (state.GetCurrent(trackIndex).animation.name == GetCommonAnimationName(_type, ELF_ANIM_TYPE_LOOKING_REVERT))
            {
                Dispose();
                if (callback != null)
                {
                    callback();
                }
            }
        };
    }

    /// <summary>
    /// Directions 1 to 8 run clockwise from straight up (same column, higher row) through right,
    /// down and left, with the diagonals between. When neither comparison differs, the method
    /// returns without playing anything. The looking clip plays once, and its revert is queued
    /// after revertDelay.
    /// </summary>
    public void PlayLookingAnim(int targetX, int targetY, float revertDelay)
    {
        int curY = pos % 10;
        int curX = pos - curY;
        int directionType = 0;
        if (curX == targetX && curY < targetY)
        {
            directionType = 1;
        }
        else if (curX < targetX && curY < targetY)
        {
            directionType = 2;
        }
        else if (curX < targetX && curY == targetY)
        {
            directionType = 3;
        }
        else if (curX < targetX && curY > targetY)
        {
            directionType = 4;
        }
        else if (curX == targetX && curY > targetY)
        {
            directionType = 5;
        }
        else if (curX > targetX && curY > targetY)
        {
            directionType = 6;
        }
        else if (curX > targetX && curY == targetY)
        {
            directionType = 7;
        }
        else if (curX > targetX && curY < targetY)
        {
            directionType = 8;
        }
        else
        {
            return;
        }
        _animation.state.SetAnimation(0, GetLookingAnimName(_type, directionType), false);
        _animation.state.AddAnimation(0, GetLookingRevertAnimName(_type, directionType), false, revertDelay);
    }

    public void Dispose()
    {
        // Clears type and position to their empty values and hides both the skeleton and the piece
        // until Rest readies it again.
        _type = 0;
        _pos = -1;
        _animation.Reset();
        _animation.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    public string GetCommonAnimationName(int cellType, int actionType)
    {
        return GetElfAnimName(ELF_ANIM_TYPE_COMMON, cellType, actionType, 0);
    }

    public string GetLookingAnimName(int cellType, int directionType)
    {
        return GetElfAnimName(ELF_ANIM_TYPE_LOOKING, cellType, 0, directionType);
    }

    public string GetLookingRevertAnimName(int cellType, int directionType)
    {
        return GetElfAnimName(ELF_ANIM_TYPE_LOOKING_REVERT, cellType, 0, directionType);
    }

    public string GetSelectAnimName(int cellType)
    {
        return GetElfAnimName(ELF_ANIM_TYPE_SELECT, cellType, 0, 0);
    }

    /// <summary>
    /// Each name is built once per key and cached; an unknown animType logs an error and returns
    /// null without caching. Callers in this class always pass _type as cellType. For type name T
    /// and direction 5, looking gives 1fk_T_5, revert repeats the direction as 1fk_T_5_5, and
    /// select gives 1fk_T4.
    /// </summary>
    private string GetElfAnimName(int animType, int cellType, int actionType, int directionType)
    {
        int dicKey = animType * 1000000 + cellType * 10000 + actionType * 100 + directionType;
        string name;
        if (!_animNameDic.TryGetValue(dicKey, out name))
        {
            switch (animType)
            {
                //1fk_ykl0
                case ELF_ANIM_TYPE_COMMON:
                    name = "1fk_" + Constants.cellElfTypeNames[cellType] + actionType;
                    break;
                //1fk_ykl_0
                case ELF_ANIM_TYPE_LOOKING:
                    name = "1fk_" + Constants.cellElfTypeNames[_type] + "_" + directionType;
                    break;
                //1fk_ykl_0_0
                case ELF_ANIM_TYPE_LOOKING_REVERT:
                    name = string.Format("1fk_{0}_{1}_{1}", Constants.cellElfTypeNames[_type], directionType);
                    break;
                //1fk_ykl4
                case ELF_ANIM_TYPE_SELECT:
                    name = string.Format("1fk_{0}4", Constants.cellElfTypeNames[_type]);
                    break;
                default:
                    Debug.LogError("Unknow elf anim type : " + animType);
                    return null;
            }
            _animNameDic.Add(dicKey, name);
        }
        return name;
    }

    public int type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }

    public int pos
    {
        get
        {
            return _pos;
        }
        set
        {
            _pos = value;
        }
    }

    public int orderInLayer
    {
        set
        {
            // The renderer is looked up on first use and kept, so later sorting-order changes skip
            // GetComponent.
            if (_meshRender == null)
            {
                _meshRender = _animation.GetComponent<MeshRenderer>();
            }
            _meshRender.sortingOrder = value;
        }
    }
}
