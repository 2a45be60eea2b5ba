/*
 * Runs the tile grid: it pools a fixed set of CellElf tiles, places them by position (column * 10
 * + row, with row 0 at the bottom) and drives all grid animations through DOTween sequences. A tap
 * on a tile is broadcast through Messenger. Clearing tiles (BurstLinkedCellElfs, BustBombCells),
 * closing gaps within columns (AdjustVerticalCells), pulling columns together
 * (AdjustHorizontalCells) and refilling (FillGapCells) each announce their end with a Messenger
 * event, so callers can chain them. _activeCells is the grid state that every method reads and
 * rewrites, and _cellsInPool must hold a tile for every AddCell call. AdjustHorizontalCells treats
 * a column as empty when its bottom place is empty, which only holds once AdjustVerticalCells has
 * dropped every tile to the bottom.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class CellElfManager : MonoBehaviour {
    //---------------------------------------------
    // Singleton
    //---------------------------------------------
    private static CellElfManager _instance;

    /// <summary>
    /// Indexed directly by tile type in GetCellSpriteByType.
    /// </summary>
    [SerializeField]
    private Sprite[] _cellSpriteHolder;
    /// <summary>
    /// Effect prefabs indexed by tile type in PlayFxCellBall; each new instance joins the per-type
    /// pool from GetSleepFxBallAnimPool.
    /// </summary>
    [SerializeField]
    private GameObject[] _cellFxBallHolder; // 避免使用新介面的使用粒子系統的指派方式
    [SerializeField]
    private GameObject _burstAnimPrefab; // 避免使用新介面的使用粒子系統的指派方式
    /// <summary>
    /// Parent for the effect instances; their local positions are set from tile local positions
    /// plus a fixed offset.
    /// </summary>
    [SerializeField]
    private Transform _cellGridTF;
    /// <summary>
    /// Kept inactive and cloned GRID_NUM times in Init; the clones, not the template, go on the
    /// grid.
    /// </summary>
    [SerializeField]
    private GameObject _templateCellElf;

    /// <summary>
    /// Tiles that are off the grid. Init fills it with GRID_NUM tiles and AddCell dequeues one per
    /// placement, so every tile taken must come back through SetCellInactive or SetAllCellsInactive
    /// before it can be placed again.
    /// </summary>
    private Queue<CellElf> _cellsInPool = new Queue<CellElf>();
    
    /// <summary>
    /// Grid state indexed by pos = column * 10 + row, with null marking an empty place. For
    /// example, pos 23 is column 2, row 3. Each tile's pos field is kept equal to its index here.
    /// </summary>
    private CellElf[] _activeCells = new CellElf[Constants.GRID_NUM];

    /// <summary>
    /// Idle burst particle systems; PlayBurstCellAnim adds to it on demand.
    /// </summary>
    private Queue<ParticleSystem> _sleepBurstAnimsPool = new Queue<ParticleSystem>();

    /// <summary>
    /// One idle pool per tile type 1 to 5, chosen by GetSleepFxBallAnimPool.
    /// </summary>
    private Queue<ParticleSystem> _sleepFxBall1AnimPool = new Queue<ParticleSystem>();
    private Queue<ParticleSystem> _sleepFxBall2AnimPool = new Queue<ParticleSystem>();
    private Queue<ParticleSystem> _sleepFxBall3AnimPool = new Queue<ParticleSystem>();
    private Queue<ParticleSystem> _sleepFxBall4AnimPool = new Queue<ParticleSystem>();
    private Queue<ParticleSystem> _sleepFxBall5AnimPool = new Queue<ParticleSystem>();

    /// <summary>
    /// Registers this component as the one GetInstance returns, and builds the tile pool before any
    /// other method can place tiles.
    /// </summary>
    private void Awake() {
        _instance = this;
        Init();
    }

    private void Init() {
        // The template is deactivated first so that every clone starts inactive.
        _templateCellElf.SetActive(false);
        var cellParentTF = _templateCellElf.transform.parent;
        for (int i = 0, imax = Constants.GRID_NUM; i < imax; i++) {
            var go = Instantiate(_templateCellElf);
            var tf = go.transform;
            tf.SetParent(cellParentTF);
            tf.localPosition = Vector3.zero;
            tf.localScale = Vector3.one;
            // A fresh clone's pos comes from the template. SetCellInactive clears a grid slot only
            // when that value is in range, then sets pos to -1.
            SetCellInactive(go.GetComponent<CellElf>());
        }
    }

    // 將點擊監聽新增的到 cell 上
    private void AddCellElfListener(CellElf elf) {
        // The handler captures elf, so a tap broadcasts the tile object itself, with whatever pos
        // and type it has at that moment.
        EventListener.Get(elf.gameObject).onDown = delegate (GameObject go, PointerEventData data) {
            Messenger.Broadcast<CellElf>(Constants.EVT_CLICK_CELL_ELF, elf);
        };
    }

    /// <summary>
    /// Fills every grid place with a new tile and flies the tiles in. It needs an empty grid and
    /// all GRID_NUM tiles in the pool: AddCell takes one tile per place, and the animation loop
    /// uses every _activeCells entry.
    /// </summary>
    public void PlayEnterBattleAnim() {
        // 統計每種類型需要的發射數量
        int[] cellSumByType = new int[6]; // 避免直接使用亂數，
                                          // 先亂數排序類型，再進行亂數
                                          // 直接亂數類型將可能產生單一類型超出格子數量
        List<int> enableTypes = new List<int>(); // 可以選擇的類型
        for (int i = 1, imax = Constants.CELL_ELF_TYPE_TOTAL; i <= imax; i++) { // 正式類型不包含第 1 排
            enableTypes.Add(i);
        }

        // 亂數排序格子位置，放置格子時，隨機彈出位置 (posRand)
        List<int> enablePos = new List<int>();
        for (int i = 0, imax = Constants.GRID_NUM; i < imax; i++) {
            enablePos.Add(i);
        }

        // 產生亂數類型
        for (int i = 0, imax = Constants.GRID_NUM; i < imax; i++) {
            int type;
            // The first 60 tiles cycle through the types to give an even base: with 5 types, i = 7
            // gives 7 % 5 + 1 = 3. Only the later random picks are counted in cellSumByType, and a
            // type leaves enableTypes once 28 random picks have gone to it.
            if (i < 60) {
                type = i % Constants.CELL_ELF_TYPE_TOTAL + 1;
            } else {
                type = Utils.RandomEnum<int>(enableTypes.ToArray());
                cellSumByType[type]++;

                // 若該類型已經消除完畢
                if (cellSumByType[type] >= 28) {
                    enableTypes.Remove(type);
                }
            }
            
            // 亂數取出格子位置，並將位置自 enablePos 中作移除
            int posRand = Utils.RandomEnum<int>(enablePos.ToArray());
            // The drawn position is removed so that no place gets two tiles.
            enablePos.Remove(posRand);

            // 將格子顯示在介面上
            AddCell(type, posRand);
        }

        // 亂數發射時間器 (每10個一組)
        Sequence sequence = DOTween.Sequence();
        // randTime keeps its value between iterations and is only redrawn at row 0.
        float randTime = 0;
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            CellElf elf = _activeCells[i];

            // The row index (i % 10), used to index the row entry of the path
            // tables. It is 0 at the start of each column, so all ten tiles of a column share one
            // random delay of 0 to 0.3 s.
            int row = i % 10;
            if (row == 0) {
                randTime = Utils.RandomRange(0.0f, 0.3f);
            }

            // Each tile runs seven Y-move steps and seven Y-scale steps on the same timeline. They
            // start 0, 0.01, 0.31, 0.41, 0.61, 0.81 and 1.01 s after the column delay, so a tile
            // lands 1.11 s after it. OnStart on the first move and OnComplete on the last mark the
            // start and end of the tile's flight.
            sequence.Insert(0.00f + randTime, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[0, row], 0.01f).SetEase(Ease.Linear).OnStart(elf.OnOpeningAnimStart));
            sequence.Insert(0.01f + randTime, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[1, row], 0.3f)).SetEase(Ease.Linear);
            sequence.Insert(0.31f + randTime, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[2, row], 0.1f)).SetEase(Ease.Linear);
            sequence.Insert(0.41f + randTime, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[3, row], 0.2f)).SetEase(Ease.Linear);
            sequence.Insert(0.61f + randTime, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[4, row], 0.2f)).SetEase(Ease.Linear);
            sequence.Insert(0.81f + randTime, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[5, row], 0.2f)).SetEase(Ease.Linear);
            sequence.Insert(1.01f + randTime, elf.transform.DOLocalMoveY(Constants.battleOpeningPosPath[6, row], 0.1f).SetEase(Ease.Linear).OnComplete(elf.OnOpeningAnimComplete));

            sequence.Insert(0.00f + randTime, elf.transform.DOScaleY(Constants.battleOpeningScalePath[0, row], 0.01f)).SetEase(Ease.Linear);
            sequence.Insert(0.01f + randTime, elf.transform.DOScaleY(Constants.battleOpeningScalePath[1, row], 0.3f)).SetEase(Ease.Linear);
            sequence.Insert(0.31f + randTime, elf.transform.DOScaleY(Constants.battleOpeningScalePath[2, row], 0.1f)).SetEase(Ease.Linear);
            sequence.Insert(0.41f + randTime, elf.transform.DOScaleY(Constants.battleOpeningScalePath[3, row], 0.2f)).SetEase(Ease.Linear);
            sequence.Insert(0.61f + randTime, elf.transform.DOScaleY(Constants.battleOpeningScalePath[4, row], 0.2f)).SetEase(Ease.Linear);
            sequence.Insert(0.81f + randTime, elf.transform.DOScaleY(Constants.battleOpeningScalePath[5, row], 0.2f)).SetEase(Ease.Linear);
            sequence.Insert(1.01f + randTime, elf.transform.DOScaleY(Constants.battleOpeningScalePath[6, row], 0.1f)).SetEase(Ease.Linear);
        }

        sequence.Play();
    }

    /// <summary>
    /// Rebuilds the grid from a list of types in position order, the layout GetSavingCells writes;
    /// 0 means an empty place and is skipped. Tiles are put straight at their final spot and
    /// finished with OnOpeningAnimComplete instead of flying in. For example, entry 23 with value 4
    /// puts a type-4 tile at x = 2 * CELL_ELF_WIDTH, y = 3 * CELL_ELF_HEIGHT.
    /// </summary>
    public void RestoreCellsState(List<int> cellsState) {
        for (int i = 0, imax = cellsState.Count; i < imax; i++) {
            if (cellsState[i] == 0) {
                continue;
            }

            var elf = AddCell(cellsState[i], i);
            float xpos = Mathf.Floor(i / 10) * Constants.CELL_ELF_WIDTH;
            float ypos = (i % 10) * Constants.CELL_ELF_HEIGHT;
            elf.transform.localPosition = new Vector3(xpos, ypos, 0);
            elf.OnOpeningAnimComplete();
        }
    }

    /// <summary>
    /// Clears the same-type group connected to the tapped tile. A group of two or more plays
    /// dispose, burst, energy-ball and flying-score effects for each tile and frees each grid place
    /// at once while its animations run. It then broadcasts EVT_GAIN_SCORE with the group size. A
    /// lone tile only broadcasts EVT_BURST_ANIM_COMPLETE with null.
    /// </summary>
    public void BurstLinkedCellElfs(CellElf targetCellElf) {
        // 爆炸的格子位置
        List<int> matchCells = new List<int>();
        
        // 檢查連續格子
        SortedDictionary<int, int> matchCellsIndexer = new SortedDictionary<int, int>();
        // The sorted keys order the group from the top row down, and left to right within a row,
        // so the effects below stagger in that order.
        CheckLinkedCellElf(targetCellElf.type, targetCellElf.pos, ref matchCellsIndexer);

        // 代入格子 pos
        foreach (int pos in matchCellsIndexer.Values) {
            matchCells.Add(pos);
        }
        matchCellsIndexer.Clear();
        matchCellsIndexer = null;

        int matchLen = matchCells.Count;
        // Tiles turn toward the tap for 0.2 + sqrt(0.1 * n) s; for example, 10 tiles give 0.2 +
        // 1.0 = 1.2 s.
        if (matchLen > 1) {
            // 格子播放看點擊目標
            PlayLookingAnim(targetCellElf.pos, 0.2f + Mathf.Sqrt(matchLen * 0.1f));

            Callback cd = null;
            CellElf elf;

            // 飛行分數器
            Sequence sequence = DOTween.Sequence();
            sequence.OnComplete(OnAllFlyingScoreAnimComplete);

            // Only one tile carries the callback that broadcasts the cleared positions. For
            // example, 10 tiles give index 2, and 2 to 4 tiles give index 0. Since floor(0.2 * n)
            // < n, the callback index always falls within the group.
            int callbackIndex = Mathf.FloorToInt(matchLen * 0.2f); // 20% * matchLen
            for (int i = 0, imax = matchLen; i < imax; i++) {
                elf = GetActiveCellElfByPos(matchCells[i]);

                cd = null;
                if (i == callbackIndex) {
                    cd = delegate () {
                        Messenger.Broadcast<int[]>(Constants.EVT_BURST_ANIM_COMPLETE, matchCells.ToArray());
                    };
                }
                // Tile i starts disposing after sqrt(0.07 * i) s, so the gaps between tiles
                // shrink; i = 4 waits about 0.53 s. The burst effect uses the same delay to match,
                // while the energy ball and flying score start 0.2 * i s late.
                elf.PlayDisposeAnim(Mathf.Sqrt(i * 0.07f), cd); // 移除格子消除動畫

                // fx cell eng
                PlayFxCellBall(elf.type, elf.transform.localPosition, i * 0.2f);
                // brust cell fx
                StartCoroutine(PlayBurstCellAnim(elf.type, elf.transform.localPosition, Mathf.Sqrt(i * 0.07f)));

                // 分數飛飛
                PlayFlyingScoreAnim(Constants.SCORE_PER_CELL_ELF * i + 5, elf.transform.localPosition, i * 0.2f, ref sequence);

                // The tile's type and position were read above. Freeing it now empties its grid
                // place before the animations end, so grid queries already treat the place as
                // empty.
                SetCellInactive(elf);
            }

            Messenger.Broadcast<int>(Constants.EVT_GAIN_SCORE, matchLen);
        } else {
            Messenger.Broadcast<int[]>(Constants.EVT_BURST_ANIM_COMPLETE, null); // 格子被點擊後會鎖定操作，連擊不會解鎖操作
            Debug.Log("No linked cells.");
        }
    }

    /// <summary>
    /// Borrows an energy-ball effect of the tile's type, adding one to the pool when it is empty,
    /// and sends it from the tile to the local point (125, 772). X eases with a sine and Y
    /// exponentially, so most of the Y travel comes late. After the 1 s flight and another 0.5 s,
    /// it is hidden and returned to the same pool. type must be 1 to 5, the only values
    /// GetSleepFxBallAnimPool maps to a pool.
    /// </summary>
    private void PlayFxCellBall(int type, Vector3 localFrom, float delay) {
        var pool = GetSleepFxBallAnimPool(type);
        if (pool.Count == 0) {
            var go = Instantiate(_cellFxBallHolder[type]);
            pool.Enqueue(go.GetComponent<ParticleSystem>());
            go.transform.SetParent(_cellGridTF);
            go.transform.localScale = Vector3.one;
        }

        var fxBallPsys = pool.Dequeue(); // particle system
        var fxBallTF = fxBallPsys.transform;
        fxBallPsys.gameObject.SetActive(true);

        // Uses the same offset from the tile's local position as PlayBurstCellAnim.
        fxBallTF.localPosition = localFrom + new Vector3(31.5f, 31, 0);

        Sequence sequence = DOTween.Sequence();
        sequence.Insert(delay, fxBallTF.DOLocalMoveX(125, 1f).SetEase(Ease.InSine).SetAutoKill(false));
        sequence.Insert(delay, fxBallTF.DOLocalMoveY(772, 1f).SetEase(Ease.InExpo).SetAutoKill(false));

        sequence.AppendInterval(0.5f);
        sequence.OnComplete(delegate () {
            fxBallPsys.gameObject.SetActive(false);
            pool.Enqueue(fxBallPsys);
        });
    }

    /// <summary>
    /// Coroutine that waits delay, borrows or creates a burst particle system, plays it at the
    /// tile's spot for the system's duration, then hides it and returns it to _sleepBurstAnimsPool.
    /// The pool only grows after the wait, so bursts that overlap in time each get their own
    /// instance.
    /// </summary>
    private IEnumerator PlayBurstCellAnim(int type, Vector3 localFrom, float delay) {
        yield return new WaitForSeconds(delay);

        if (_sleepBurstAnimsPool.Count == 0) {
            var anim = Instantiate(_burstAnimPrefab);
            var animTF = anim.transform;
            animTF.SetParent(_cellGridTF);
            animTF.localScale = Vector3.one;
            anim.SetActive(false);
            _sleepBurstAnimsPool.Enqueue(anim.GetComponent<ParticleSystem>());
        }

        var skAnim = _sleepBurstAnimsPool.Dequeue();
        skAnim.gameObject.SetActive(true);
        skAnim.Play();

        skAnim.transform.localPosition = localFrom + new Vector3(31.5f, 31, 0);
        yield return new WaitForSeconds(skAnim.duration);
        skAnim.gameObject.SetActive(false);
        _sleepBurstAnimsPool.Enqueue(skAnim);
    }

    /// <summary>
    /// Passes the caller's sequence by reference to BattleView, so all flying scores of one burst
    /// go into it. The OnComplete the caller set then runs OnAllFlyingScoreAnimComplete once.
    /// </summary>
    private void PlayFlyingScoreAnim(int scoreOffset, Vector3 burstLocalPos, float delay, ref Sequence seq) {
        BattleView.GetInstance().PlayFlyingScoreAnim(scoreOffset, burstLocalPos, delay, ref seq);
    }

    private void OnAllFlyingScoreAnimComplete() {
        Messenger.Broadcast(Constants.EVT_ADJUST_SCORE);
    }

    // revertDelay: 當倒數該時間，格子將會回復原位
    private void PlayLookingAnim(int pos, float revertDelay) {
        // y is the row of pos, and x is pos minus that row, which is column * 10 rather than the
        // column index: pos 23 gives y = 3, x = 20. Every active tile gets the same values.
        int y = pos % 10;
        int x = pos - y;

        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            CellElf elf = _activeCells[i];
            if (elf != null) {
                elf.PlayLookingAnim(x, y, revertDelay);
            }
        }
    }

    /// <summary>
    /// Returns every active tile to its normal animation.
    /// </summary>
    public void PlayIdileAnim() {
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            CellElf elf = _activeCells[i];
            if (elf != null) {
                elf.PlayNormalAnim();
            }
        }
    }

    /// <summary>
    /// Closes gaps within each column by dropping tiles. Columns are walked from the bottom up;
    /// oldHollowCount counts the empty places seen so far, and each tile drops that many places
    /// over oldHollowCount * 0.1 s. movingCells holds the current unbroken run of falling tiles;
    /// when the run ends, it gets a bubble landing timed to the end of its fall. For example, with
    /// rows 2 and 3 empty, tiles at rows 4 to 6 move to rows 2 to 4 in 0.2 s, and a run of 3
    /// bubbles from row 2.
    /// </summary>
    public void AdjustVerticalCells() {
        int oldHollowCount = 0; // 推動過程中一直記錄空格子
        int[] cellsMovedOffset = new int[10];
        List<int> movingCells = new List<int>();

        int movingNum = 0; // 有做移動才播放調整過程中需要的音效
        Sequence sequence = DOTween.Sequence();
        for (int i = 0, imax = Constants.GRID_NUM; i < imax; i++) {
            if (i % 10 == 0) {
                // 第一排不會移動，既不會消除到，所以需要清空一些記錄
                oldHollowCount = 0;
                movingCells.Clear();
            }

            var elf = GetActiveCellElfByPos(i);
            if (elf == null) {
                oldHollowCount++;
                movingCells.Clear(); // 空格子，需要要清空，不然最後的效果會錯
            } else {
                if (oldHollowCount > 0) {
                    movingCells.Add(i);

                    int toPos = i - oldHollowCount;
                    if (_activeCells[toPos] != null) {
                        Debug.LogError(string.Format("Cant move {0} to {1}, because {1} exists cell", elf.pos, toPos));
                    }
                    _activeCells[elf.pos] = null;
                    _activeCells[toPos] = elf;
                    elf.pos = toPos;

                    movingNum++;
                    var y = toPos % 10;
                    var tweener = elf.transform.DOLocalMoveY(y * Constants.CELL_ELF_HEIGHT, oldHollowCount * 0.1f).SetEase(Ease.InExpo).SetAutoKill(false);

                    // cells 下落結束動畫
                    if ((i + 1) % 10 == 0 || GetActiveCellElfByPos(i + 1) == null) {
                        PlayContinuousBubbleAnim(movingCells[0] - oldHollowCount, movingCells.Count, tweener.Duration(true), sequence);
                    }
                    sequence.Insert(0, tweener);
                }
            }

            // After a column's last row, this holds the column's total empty count, which the
            // completion event reports per column.
            cellsMovedOffset[i / 10] = oldHollowCount;
        }

        sequence.OnComplete(delegate () {
            Messenger.Broadcast<int[]>(Constants.EVT_VERTICAL_CELLS_MOVING_COMPLETE, cellsMovedOffset);
        });

        // When nothing moved, Complete ends the empty sequence at once, so listeners still get
        // EVT_VERTICAL_CELLS_MOVING_COMPLETE.
        if (movingNum == 0) {
            sequence.Complete();
        } else {
            sequence.Play();
        }
    }

    /// <summary>
    /// Coroutine that calls callback once delaySec seconds have passed.
    /// </summary>
    private IEnumerator DelayCall(float delaySec, Callback callback) {
        yield return new WaitForSeconds(delaySec);
        callback();
    }

    /// <summary>
    /// Adds a landing squash to a run of cellLen tiles starting at startPos, with every 0.2 s punch
    /// inserted into seq at timePos. Each tile punches down by a running offset and stretches in Y
    /// by 0.05 * (cellLen - i), and the offset grows by each stretch. For 3 tiles, the stretches
    /// are 0.15, 0.10 and 0.05, and the offsets are the start value, +0.15 and +0.25. The one or
    /// two tiles under the run are pressed as well.
    /// </summary>
    private void PlayContinuousBubbleAnim(int startPos, int cellLen, float timePos, Sequence seq) {
        // 第一顆不必隔格
        float offset = 0;
        var yPos = startPos % 10;
        // The start offset depends on the run's row: row 1 or a one-tile run uses 41.354, higher
        // rows use a full tile height, and a multi-tile run from row 0 stays at 0.
        if (yPos == 1 || cellLen == 1) {
            offset = 41.354f;
        } else if (yPos > 1) {
            offset = Constants.CELL_ELF_HEIGHT; // 超過 1 顆需要有隔格
        }

        // cell pom
        for (int i = 0; i < cellLen; i++) {
            var elf = GetActiveCellElfByPos(startPos + i);
            if (elf == null) {
                continue;
            }
            var cellTF = GetActiveCellElfByPos(startPos + i).transform;
            // Finishes any tween still running on this tile so the punch starts from settled
            // values.
            cellTF.DOComplete();

            seq.Insert(timePos, cellTF.DOPunchPosition(new Vector3(0, -1f * offset, 0), 0.2f, 10, 1));

            var tarScaleY = 0.05f * (cellLen - i);
            seq.Insert(timePos, cellTF.DOPunchScale(new Vector3(0, tarScaleY, 0), 0.2f, 10, 1));
            offset += tarScaleY;
        }

        // 是否有第二顆開始 (最底函數)
        if (yPos > 0) {
            // 第一顆格子
            var firstBaseCell = GetActiveCellElfByPos(startPos - 1);
            // Because yPos > 0, startPos - 1 is the tile directly under the run in the same
            // column, and it always gets a Y squash of -0.667. Only when a run of more than one
            // tile starts at row 2 or higher does that tile also dip by 20.646 and the tile two
            // below squash by -0.333.
            if (firstBaseCell != null) {
                var firstBaseTF = firstBaseCell.transform;
                firstBaseTF.DOComplete();

                if (yPos == 1 || cellLen == 1) {
                } else if (yPos > 1) {
                    // 第一顆下去
                    seq.Insert(timePos, firstBaseTF.DOPunchPosition(new Vector3(0, -20.646f, 0), 0.2f, 10, 1));
                    // 第二顆變大 (第二顆=最底格)
                    var secondBaseCell = GetActiveCellElfByPos(startPos - 2);
                    if (secondBaseCell != null) {
                        var secondBaseTF = secondBaseCell.transform;
                        seq.Insert(timePos, secondBaseTF.DOPunchScale(new Vector3(0, -0.333f, 0), 0.2f, 10, 1));
                    } else {
                        Debug.LogError("secondBaseCell is null: " + (startPos - 2));
                    }
                }
                // 第一顆變大
                seq.Insert(timePos, firstBaseTF.DOPunchScale(new Vector3(0, -0.667f, 0), 0.2f, 10, 1));
            }
        }
    }

    /// <summary>
    /// Pulls columns toward the middle column m = floor(CELL_GRID_COL_TOTAL / 2). Columns left of m
    /// move right, and columns right of m move left, by the number of empty columns passed, each
    /// move taking oldHollowCount * 0.1 s. EVT_HORIZONTAL_CELLS_MOVING_COMPLETE is broadcast when
    /// the moves end, or at once when nothing moved.
    /// </summary>
    public void AdjustHorizontalCells() {
        int oldHollowCount = 0;
        int movingNum = 0;
        Sequence sequence = DOTween.Sequence();

        int startPos = Mathf.FloorToInt(Constants.CELL_GRID_COL_TOTAL * 0.5f) * 10; // 第一排不能動，所以是 [1, 2, 3, 4, 5] (col = 4) => col + 1
        int hollowCellLen = Mathf.FloorToInt(Constants.CELL_GRID_COL_TOTAL * 0.5f) + 1; // +1 是因為第一排是起始

        // 1.前半部分
        for (int i = startPos; i >= 0; i--) {
            // Walking down from row 0 of column m visits each column's row 9 first and its row 0
            // last, so a column's emptiness only shifts the columns to its left. For example, if
            // column m - 1 is empty, every tile of column m - 2 moves to m - 1 (toPos = i + 10).
            var elf = GetActiveCellElfByPos(i);

            if (elf == null) {
                if (i % 10 == 0) {
                    oldHollowCount++;
                }
            } else {
                if (oldHollowCount > 0) {
                    int toPos = i + (10 * oldHollowCount);
                    if (_activeCells[toPos] != null) {
                        Debug.LogError(string.Format("Cant move {0} to {1}, because {1} exists cell", elf.pos, toPos));
                    }
                    _activeCells[elf.pos] = null;
                    _activeCells[toPos] = elf;
                    elf.pos = toPos;

                    movingNum++;
                    int x = Mathf.FloorToInt(toPos / 10);
                    sequence.Insert(0, elf.transform.DOLocalMoveX(x * Constants.CELL_ELF_WIDTH, oldHollowCount * 0.1f).SetEase(Ease.InExpo).SetAutoKill(false));
                }
            }
        }

        // 2.後半部分
        oldHollowCount = 0;
        // From column m + 1 upward, row 0 comes first, so an empty column is counted before its
        // own rows, and every tile further right shifts left by the empty columns passed.
        for (int i = hollowCellLen * 10, imax = Constants.GRID_NUM; i < imax; i++) {
            var elf = GetActiveCellElfByPos(i);

            if (elf == null) {
                if (i % 10 == 0) {
                    oldHollowCount++;
                }
            } else {
                if (oldHollowCount > 0) {
                    int toPos = i - (10 * oldHollowCount);
                    if (_activeCells[toPos] != null) {
                        Debug.LogError(string.Format("Cant move {0} to {1}, because {1} exists cell", elf.pos, toPos));
                    }
                    _activeCells[elf.pos] = null;
                    _activeCells[toPos] = elf;
                    elf.pos = toPos;

                    movingNum++;
                    int x = Mathf.FloorToInt(toPos / 10);
                    sequence.Insert(0, elf.transform.DOLocalMoveX(x * Constants.CELL_ELF_WIDTH, oldHollowCount * 0.1f).SetEase(Ease.InExpo).SetAutoKill(false));
                }
            }
        }

        sequence.OnComplete(delegate () {
            Messenger.Broadcast(Constants.EVT_HORIZONTAL_CELLS_MOVING_COMPLETE);
        });

        // Complete then Kill ends the empty sequence at once, which sends the broadcast, and then
        // discards it.
        if (movingNum == 0) {
            sequence.Complete();
            sequence.Kill();
        } else {
            sequence.Play();
        }
    }

    public void FillGapCells(int[] burstColNumMarks) {
        
    }

    /// <summary>
    /// Drops new tiles into the empty places at the top of each column. Positions are scanned from
    /// the last one down. The first occupied place in a column skips the rest of it: i -= i % 10
    /// jumps to row 0, and the loop's i-- then moves to the previous column's row 9. Each new tile
    /// starts CELL_GRID_ROW_TOTAL rows above its place, falls for 0.2 s, and is then finished with
    /// OnOpeningAnimComplete.
    /// </summary>
    public void FillGapCells() {
        Sequence sequence = DOTween.Sequence();

        bool isCallLastComplete = true;
        bool loop = true;
        for (int i = Constants.GRID_NUM - 1; i >= 0; i--) {
            var elf = GetActiveCellElfByPos(i);
            if (elf != null) {
                i -= i % 10;
            } else {
                loop = false;
                int cellType = Utils.RandomRange(1, 6); // 1 ~ 5
                var newElf = AddCell(cellType, i);
                var newCellTF = newElf.transform;

                var col = Mathf.FloorToInt(i / Constants.CELL_GRID_ROW_TOTAL); // 12 / 4 = 3
                var row = i % Constants.CELL_GRID_ROW_TOTAL; // 12 % 4 = 0

                var posY = row + Constants.CELL_GRID_ROW_TOTAL; // 向上偏移 1 排
                newCellTF.localPosition = new Vector3(col * Constants.CELL_ELF_WIDTH, posY * Constants.CELL_ELF_HEIGHT, newCellTF.localPosition.z);

                sequence.Insert(0f, newCellTF.DOLocalMoveY(row * Constants.CELL_ELF_HEIGHT, 0.2f));
                sequence.InsertCallback(0.2f, newElf.OnOpeningAnimComplete);

                // When row equals CELL_GRID_COL_TOTAL - 1, the drops gathered so far are handed to
                // OnFillRowGapCellsComplete and played, and a new sequence collects the next ones.
                // Only the first hand-off carries the completion broadcast, because
                // isCallLastComplete is cleared after it.
                if (row == Constants.CELL_GRID_COL_TOTAL - 1) {
                    OnFillRowGapCellsComplete(ref sequence, i, Constants.CELL_GRID_COL_TOTAL - row, isCallLastComplete);
                    isCallLastComplete = false;
                    sequence = DOTween.Sequence();
                }
            }
        }

        // loop stays true only when no empty place was found, in which case the completion event
        // is sent directly.
        if (loop) {
            Messenger.Broadcast(Constants.EVT_FILL_GAPCELL_COMPLETE);
        }
    }

    /// <summary>
    /// Adds the bubble landing at the sequence's current end, after all its drops, then plays it;
    /// broadcast decides whether the sequence's end sends EVT_FILL_GAPCELL_COMPLETE.
    /// </summary>
    private void OnFillRowGapCellsComplete(ref Sequence seq, int startPos, int cellLen, bool broadcast) {
        // 生成連續泡泡動畫
        PlayContinuousBubbleAnim(startPos, cellLen, seq.Duration(true), seq);
        seq.OnComplete(delegate() {
            if (broadcast) {
                Messenger.Broadcast(Constants.EVT_FILL_GAPCELL_COMPLETE);
            }
        });
        seq.PlayForward();
    }

    // for recursion
    private void CheckLinkedCellElf(int type, int pos, ref SortedDictionary<int, int> matchCells) {
        // Depth-first flood fill over same-type tiles. The visited check comes before the tile
        // lookup, so no place is entered twice. Row steps (pos ± 1) are kept inside the column by
        // the row checks. Column steps (pos ± 10) rely on GetActiveCellElfByPos returning null
        // outside the grid, which ends that branch.
        int sortKey = GetBurstCellSortKey(pos);
        if (matchCells.ContainsKey(sortKey)) {
            return;
        }

        var elf = GetActiveCellElfByPos(pos);
        if (elf == null || elf.type != type) {
            return;
        }

        matchCells.Add(sortKey, pos);

        int row = pos % 10;
        if (row < 9) {
            CheckLinkedCellElf(type, pos + 1, ref matchCells);
        }
        if (row > 0) {
            CheckLinkedCellElf(type, pos - 1, ref matchCells);
        }
        CheckLinkedCellElf(type, pos - 10, ref matchCells);
        CheckLinkedCellElf(type, pos + 10, ref matchCells);
    }

    /// <summary>
    /// Ascending keys run from the top row down, and left to right within a row. For example, pos
    /// 23 (row 3) gives 6 * 100 + 20 = 620, while pos 29 (row 9) gives 20 and comes first.
    /// </summary>
    private int GetBurstCellSortKey(int gridPos) {
        int localPos = gridPos % 10;
        // Wdpos = (9 - lPos) * 10 * 10 + gridPos - lPos
        return (9 - localPos) * 10 * 10 + (gridPos - localPos);
    }

    /// <summary>
    /// Returns true when no active tile has an orthogonal neighbour of its own type, meaning no
    /// group can be burst. It stops at the first such pair.
    /// </summary>
    public bool CheckNoSameTypeNeighbor() {
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            // 對每個 cell 做檢查
            if (_activeCells[i] != null) {
                if (CheckNeighbors(_activeCells[i])) {
                    return false;
                }
            }
        }

        return true;
    }

    public int GetActivateCellNum() {
        int ret = 0;
        for (int i = 0, imax = Constants.GRID_NUM; i < imax; i++) {
            if (_activeCells[i] != null) {
                ret++;
            }
        }
        return ret;
    }

    /// <summary>
    /// Uses the same neighbour rule as CheckLinkedCellElf: row checks keep pos ± 1 in the column,
    /// and pos ± 10 depends on the null returned outside the grid.
    /// </summary>
    private bool CheckNeighbors(CellElf elf) {
        int type = elf.type;
        CellElf target = null;
        int row = elf.pos % 10;

        // 檢查右邊
        target = row < 9 ? GetActiveCellElfByPos(elf.pos + 1) : null;
        if (target != null && target.type == type) {
            return true;
        }
        // 檢查左邊
        target = row > 0 ? GetActiveCellElfByPos(elf.pos - 1) : null;
        if (target != null && target.type == type) {
            return true;
        }
        // 檢查上邊
        target = GetActiveCellElfByPos(elf.pos - 10);
        if (target != null && target.type == type) {
            return true;
        }
        // 檢查下邊
        target = GetActiveCellElfByPos(elf.pos + 10);
        if (target != null && target.type == type) {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Sends every active tile to pivot, scaling it to zero over 0.35 s and disposing it when its X
    /// move ends. Tiles start 0.05 s apart in grid order and shake while they wait; the first tile
    /// waits 0 s, so it does not shake. With 40 tiles, the last ends 39 * 0.05 + 0.35 = 2.3 s after
    /// the start. _activeCells is left unchanged, and the played sequence is returned.
    /// </summary>
    public Sequence PlayRoundOverAnim(Vector3 pivot) {
        Sequence sequence = DOTween.Sequence();

        int movingIndex = 0;
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            CellElf elf = _activeCells[i];
            if (elf == null) {
                continue;
            }

            elf.orderInLayer = 1;
            var elfTF = elf.transform;
            
            var delay = movingIndex * 0.05f;
            if (delay > 0) {
                elfTF.DOShakeRotation(delay, 20, 20, 90);
            }
            
            sequence.Insert(delay, elf.transform.DOLocalMoveY(pivot.y, 0.35f).SetEase(Ease.Linear));
            sequence.Insert(delay, elf.transform.DOLocalMoveX(pivot.x, 0.35f).SetEase(Ease.InOutSine).OnComplete(elf.Dispose));
            sequence.Insert(delay, elf.transform.DOScale(Vector3.zero, 0.35f).SetEase(Ease.Linear));

            movingIndex++;
        }

        return sequence.Play();
    }

    /// <summary>
    /// Disposes every active tile but leaves them in _activeCells; SetAllCellsInactive also empties
    /// the grid and pools them.
    /// </summary>
    public void DisposeAllCells() {
        CellElf elf;
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            elf = _activeCells[i];
            if (elf != null) {
                elf.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns every active tile to the pool and empties the grid. Unlike SetCellInactive, it
    /// leaves each tile's pos unchanged.
    /// </summary>
    public void SetAllCellsInactive() {
        CellElf elf;
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            elf = _activeCells[i];
            if (elf == null) {
                continue;
            }
            _cellsInPool.Enqueue(elf);
            _activeCells[i] = null;
            elf.Dispose();
        }
    }

    /// <summary>
    /// Out-of-range positions give null, which the neighbour and flood-fill code rely on to stop at
    /// the grid edges.
    /// </summary>
    public CellElf GetActiveCellElfByPos(int pos) {
        if (pos < 0 || pos >= _activeCells.Length) {
            return null;
        }
        return _activeCells[pos];
    }

    /// <summary>
    /// Frees the tile's grid place when its pos is in range, sets pos to -1 and returns the tile to
    /// the pool. It does not hide or dispose the tile, so the visuals are left to the caller's
    /// animations.
    /// </summary>
    private void SetCellInactive(CellElf elf) {
        if (0 <= elf.pos && elf.pos < _activeCells.Length) {
            _activeCells[elf.pos] = null;
        }
        elf.pos = -1;
        _cellsInPool.Enqueue(elf);
    }

    /// <summary>
    /// Takes the next pooled tile, resets it to type and pos, records it in the grid and attaches
    /// the tap handler. Queue.Dequeue throws on an empty pool, so at most the GRID_NUM tiles built
    /// in Init can be placed. pos should be empty, because the slot is overwritten.
    /// </summary>
    private CellElf AddCell(int type, int pos) {
        var elf = _cellsInPool.Dequeue();
        elf.Rest(type, pos);

        // 記錄介面上的 active cell
        _activeCells[pos] = elf;

        AddCellElfListener(elf);
        return elf;
    }

    public Sprite GetCellSpriteByType(int type) {
        return _cellSpriteHolder[type];
    }

    public Sprite[] GetNeighborCells(int targetType) {
        return null;
    }

    /// <summary>
    /// Shuffles types among the active tiles. The current types are gathered into a list, and each
    /// tile draws one and removes it, so each type keeps its count and only its places change.
    /// Every change animation is inserted at time 0, and the unplayed sequence is returned.
    /// </summary>
    public Sequence RandAllCellsType() {
        // 記錄當前使用中格子的類型
        List<int> usingTypes = new List<int>();
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            CellElf elf = _activeCells[i];
            if (elf == null) {
                continue;
            }
            usingTypes.Add(elf.type);
        }

        Sequence sequence = DOTween.Sequence();
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            CellElf elf = _activeCells[i];
            if (elf == null) {
                continue;
            }

            // 隨機出「類型」，並從沒在使用的類型中刪除該類型
            var range = Utils.RandomRange(0, usingTypes.Count);
            var cellType = usingTypes[range];
            usingTypes.RemoveAt(range);

            // Each tile gets a random scale argument of 0 to 100 for its change animation.
            float scale = Utils.RandomRange(0.0f, 100.0f);

            sequence.Insert(0, elf.PlayChangeFacadeAnim(cellType, scale, 0));
        }

        return sequence;
    }

    /// <summary>
    /// Clears the up-to-nine tiles of the 3 × 3 block centred on the target, whatever their types,
    /// skipping places outside the grid and empty places. It plays the same per-tile effects as
    /// BurstLinkedCellElfs, with a looking time of 0.2 + sqrt(0.05 * n) and the callback on tile
    /// floor(0.3 * n). A full block of 9 gives about 0.87 s and index 2.
    /// </summary>
    public void BustBombCells(CellElf targetCellElf) {
        List<int> matchCells = new List<int>();

        int[][] tars = new int[9][];
        // Offsets are {column, row}, listed from the row above down to the row below and left to
        // right within each row, which sets the effect order.
        tars[0] = new int[] { -1, 1 };
        tars[1] = new int[] { 0, 1 };
        tars[2] = new int[] { 1, 1 };
        tars[3] = new int[] { -1, 0 };
        tars[4] = new int[] { 0, 0 }; // 中心出來
        tars[5] = new int[] { 1, 0 };
        tars[6] = new int[] { -1, -1 };
        tars[7] = new int[] { 0, -1 };
        tars[8] = new int[] { 1, -1 };

        int centerCol = Mathf.FloorToInt(targetCellElf.pos / 10);
        int centerRow = (targetCellElf.pos % 10);
        for (int i = 0, imax = tars.Length; i < imax; i++) {
            int colsOffset = tars[i][0];
            int rowsOffset = tars[i][1];

            int fcol = colsOffset + centerCol;
            int frow = rowsOffset + centerRow;
            if (fcol < 0 || fcol >= Constants.CELL_GRID_COL_TOTAL) {
                continue;
            }
            if (frow < 0 || frow >= Constants.CELL_GRID_ROW_TOTAL) {
                continue;
            }

            int pos = (fcol * 10) + frow;
            if (GetActiveCellElfByPos(pos) == null) {
                continue;
            }

            matchCells.Add(pos);
        }

        // 格子播放聽點擊目標
        PlayLookingAnim(targetCellElf.pos, 0.2f + Mathf.Sqrt(matchCells.Count * 0.05f));

        Callback cd = null;
        CellElf elf;

        // 飛行分數器
        Sequence sequence = DOTween.Sequence();
        sequence.OnComplete(OnAllFlyingScoreAnimComplete);

        int callbackIndex = Mathf.FloorToInt(matchCells.Count * 0.3f); // 30% * matchLen
        for (int i = 0, imax = matchCells.Count; i < imax; i++) {
            elf = GetActiveCellElfByPos(matchCells[i]);
            Debug.Log(matchCells[i]);

            cd = null;
            if (i == callbackIndex) {
                cd = delegate () {
                    Messenger.Broadcast<int[]>(Constants.EVT_BURST_ANIM_COMPLETE, matchCells.ToArray());
                };
            }

            elf.PlayDisposeAnim(Mathf.Sqrt(i * 0.07f), cd); // 移除格子消除動畫

            // fx cell eng
            PlayFxCellBall(elf.type, elf.transform.localPosition, i * 0.2f);
            // brust cell fx
            StartCoroutine(PlayBurstCellAnim(elf.type, elf.transform.localPosition, Mathf.Sqrt(i * 0.07f)));

            // 分數飛飛
            PlayFlyingScoreAnim(Constants.SCORE_PER_CELL_ELF * i + 5, elf.transform.localPosition, i * 0.2f, ref sequence);

            SetCellInactive(elf);
        }

        Messenger.Broadcast<int>(Constants.EVT_GAIN_SCORE, matchCells.Count);
    }

    /// <summary>
    /// Writes the grid as comma-separated types in position order, with 0 for an empty place; three
    /// places might give "3,0,1". An all-empty grid gives an empty string instead of a list of
    /// zeros.
    /// </summary>
    public string GetSavingCells() {
        StringBuilder sb = new StringBuilder();
        bool isEmpty = true;
        for (int i = 0, imax = _activeCells.Length; i < imax; i++) {
            if (i > 0) {
                sb.Append(",");
            }
            var elf = _activeCells[i];
            sb.Append(elf == null ? 0 : elf.type);
            if (elf != null) {
                isEmpty = false;
            }
        }

        return isEmpty ? string.Empty : sb.ToString();
    }

    /// <summary>
    /// Types 1 to 5 map to their own pools; any other type gives null.
    /// </summary>
    public Queue<ParticleSystem> GetSleepFxBallAnimPool(int cellType) {
        switch (cellType) {
            case 1:
                return _sleepFxBall1AnimPool;
            case 2:
                return _sleepFxBall2AnimPool;
            case 3:
                return _sleepFxBall3AnimPool;
            case 4:
                return _sleepFxBall4AnimPool;
            case 5:
                return _sleepFxBall5AnimPool;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the instance set by the latest Awake, or null before any Awake has run.
    /// </summary>
    public static CellElfManager GetInstance() {
        return _instance;
    }
}
