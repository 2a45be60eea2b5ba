/*
 * Clears a combo of elves from the board and animates the result. On entry, each combo elf is
 * unregistered and plays a staggered burst, particle and flying-score effect. For big combos, an
 * item elf spawns at the manager's chosen key. The remaining elves in each affected column then
 * fall, and in normal mode empty columns close toward the middle. The clear, fall and shift tweens
 * go into one sequence whose completion picks IDLE or FILL. Until then, CheckTransitions keeps
 * returning CLEAN. Exit finishes the sequence and resets the combo data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace BattleFSM
{
	public class CleanState : BaseState
	{

		/// <summary>
		/// Returned by CheckTransitions; holds CLEAN until the sequence's completion handler
		/// changes it.
		/// </summary>
		private int _goalState;
		/// <summary>
		/// Holds the burst callbacks and the fall and shift tweens; its completion decides the next
		/// state.
		/// </summary>
		private Sequence _seq;
		/// <summary>
		/// Holds the particle flights and flying-score effects, separate from the state-deciding
		/// sequence.
		/// </summary>
		private Sequence _effectSeq;
		private ElfView _itemElf = null;
		/// <summary>
		/// Column base keys (key minus its row) of the columns that lost elves, each queued once in
		/// first-cleared order; AdjustVerticalPosition consumes one per column.
		/// </summary>
		private Queue<int> _disposedElfBottomPositions = new Queue<int> ();

		public CleanState ()
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			_seq = DOTween.Sequence ();
			_effectSeq = DOTween.Sequence ();
			_disposedElfBottomPositions.Clear ();
			_goalState = GetStateType ();
			int cleanNum = battleManager.comboElfViews.Count;
			// The score here only feeds the clean tip.
			int score = BattleFSMManager.GetScoreByElfNum (cleanNum);
			CombineElfs ();
			// -1 means no item elf is due. Otherwise, the new item is registered before the fall
			// pass, so that pass treats its cell as occupied.
			if (battleManager.futureItemElfKey > -1) {
				CreateItemElf (cleanNum, battleManager.futureItemElfKey);
				if (_itemElf != null) {
					battleManager.view.AddActiveElfView (_itemElf);
				}

			}
			AdjustElfsPosition ();
			battleManager.view.ShowCleanElfTip (cleanNum, score);
			PlayAvatarAnims (cleanNum);
			// Combos of 5 or more also get rating text, the same minimum at which CreateItemElf
			// makes an item.
			if (cleanNum >= 5) {
				PlayFlyingTxtAnim (cleanNum);
			}
		}

		public override void Update ()
		{
			base.Update ();
		}

		public override void Exit ()
		{
			base.Exit ();
			// Jumps pending tweens to their end before killing the sequence, so elves sit at their
			// final positions.
			_seq.Complete ();
			_seq.Kill ();
			_seq = null;
			_itemElf = null;
			// Resets the item key and combo list so the next clean starts fresh.
			battleManager.futureItemElfKey = -1;
			_disposedElfBottomPositions.Clear ();
			battleManager.comboElfViews.Clear ();
		}

		public override int CheckTransitions ()
		{
			return _goalState;
		}

		public override int GetStateType ()
		{
			return BattleConstants.FSMState.CLEAN;
		}

		private void CombineElfs ()
		{
			for (int i = 0, maxNum = battleManager.comboElfViews.Count; i < maxNum; i++) {
				ElfView elf = battleManager.comboElfViews [i];
				AddElfCleanEffect (elf, i);
				// Unregistered from the board at once, so the fall pass sees these cells as empty
				// while the bursts play later.
				battleManager.view.DisposeElfView (elf);
				elf.Disappear ();
				// Keys are column × ELF_XY_DIV_NUM + row; subtracting the row leaves the column's
				// bottom key.
				int elfBottomPosition = elf.elfKey - elf.elfKey % BattleConstants.ELF_XY_DIV_NUM;
				if (!_disposedElfBottomPositions.Contains (elfBottomPosition)) {
					_disposedElfBottomPositions.Enqueue (elfBottomPosition);
				}
			}
		}

		private void OnCellClean (ElfView elf)
		{
			// Disposes an elf only when it is combinable or forced to clean.
			if (elf.combinable || elf.forceClean) {
				battleManager.view.DisposeElfView (elf);
				elf.Dispose ();
			}
		}

		private void AdjustElfsPosition ()
		{
			AdjustVerticalPosition ();
			if (battleManager.levelInfo.mode == BattleConstants.BattleMode.normal) {
				AdjustHorizontalPosition ();
			}
			// Attached after both passes, so it fires once the last inserted tween ends.
			_seq.OnComplete (OnCombineComplete);
		}

		//上下调整小球位置
		private void AdjustVerticalPosition ()
		{
			// Falls begin a fifth of the way into the length the sequence has so far, while later
			// bursts are still going.
			float fallStartTime = _seq.Duration (true) * 0.2f;
			// Walks each queued column bottom-up: n is the row and emptyCount the number of gaps
			// seen below. It needs at least one queued column, that is, a non-empty combo.
			int n = 0;
			int emptyCount = 0;
			ElfView elf;
			int goalKey;
			List<ElfView> fallingElfs = new List<ElfView> ();
			ElfView[] bottomElfs = new ElfView[2];
			float bottomFallingTime = 0;
			while (true) {
				// Column done: its landing bounce plays, then the walk moves to the next queued
				// column or stops when none is left.
				if (n == BattleConstants.CellGrid.CAPACITY_HEIGHT) {
					if (fallingElfs.Count > 0) {
						PlayContinuousBubbleAnim (fallingElfs, bottomElfs, bottomFallingTime, _seq);
					}
					fallingElfs.Clear ();
					bottomElfs [0] = null;
					bottomElfs [1] = null;
					_disposedElfBottomPositions.Dequeue ();
					if (_disposedElfBottomPositions.Count == 0)
						break;
					emptyCount = 0;
					n = 0;
				}
				elf = battleManager.view.GetActiveElfView (_disposedElfBottomPositions.Peek () + n);
				if (elf == null) {
					emptyCount++;
				} else if (emptyCount > 0) {
					// Drops the elf one cell height per gap below it, with the time scaling the
					// same way; two gaps mean two offsets over 2 × ELF_FALL_SPEED.
					Tweener tweener = elf.transform.DOLocalMoveY (elf.transform.localPosition.y - BattleConstants.ELF_POSITION_OFFSET.y * emptyCount,
						                  emptyCount * BattleConstants.ELF_FALL_SPEED).SetEase (Ease.InExpo).SetAutoKill (false);
					_seq.Insert (fallStartTime, tweener);
					goalKey = elf.elfKey - emptyCount;
					// The key changes at once, so later lookups see the elf in its new row.
					battleManager.view.ChangeActiveElfKey (elf, goalKey);
					fallingElfs.Add (elf);
					// The lowest falling elf sets when the bounce starts and which resting elves,
					// one and two rows below its new key, get squashed.
					if (fallingElfs.Count == 1) {
						bottomFallingTime = fallStartTime + tweener.Duration (true);
						bottomElfs [0] = battleManager.view.GetActiveElfView (fallingElfs [0].elfKey - 1);
						bottomElfs [1] = battleManager.view.GetActiveElfView (fallingElfs [0].elfKey - 2);
					}
				}
				n++;
			}
		}

		private void PlayContinuousBubbleAnim (List<ElfView> fallingElfs, ElfView[] bottomElfs, float timePos, Sequence seq)
		{
			float horizonSquash = 0;
			int bottomRow = fallingElfs [0].elfKey % BattleConstants.ELF_XY_DIV_NUM;
			// Squash is two thirds of a cell when landing on row 1 or when a single elf falls, a
			// full cell when landing higher, and none on row 0.
			if (bottomRow == 1 || fallingElfs.Count == 1) {
				horizonSquash = 0.667f * BattleConstants.ELF_POSITION_OFFSET.y;
			} else if (bottomRow > 1) {
				horizonSquash = 1f * BattleConstants.ELF_POSITION_OFFSET.y;
			}
			float moveOffset = horizonSquash;
			for (int i = 0, maxI = fallingElfs.Count; i < maxI; i++) {
				Transform tf = fallingElfs [i].animTF;
				seq.Insert (timePos, tf.DOPunchPosition (new Vector3 (0, -1f * moveOffset, 0), 0.14f, 10, 1, false));
				// Higher elves punch less: with 3 falling, the scale offsets are 15, 10 and 5, and
				// the move offsets are squash, squash+15 and squash+25.
				float scaleOffset = 0.05f * (maxI - i) * 100;
				seq.Insert (timePos, tf.DOPunchScale (new Vector3 (0, scaleOffset, 0), 0.14f, 10, 1));
				moveOffset += scaleOffset;
			}
			// The elf directly below is squashed; for a multi-elf stack landing above row 1, it is
			// also pushed down and the elf under it squashed.
			if (bottomRow > 0) {
				ElfView bottomElfView = bottomElfs [0];
				if (bottomElfView != null) {
					Transform tf = bottomElfView.transform;
					if (bottomRow > 1 && fallingElfs.Count > 1) {
						seq.Insert (timePos, tf.DOPunchPosition (new Vector3 (0, -0.333f * BattleConstants.ELF_POSITION_OFFSET.y, 0), 0.14f, 10, 1, false));
						ElfView bottomBottomElfView = bottomElfs [1];
						if (bottomBottomElfView != null) {
							seq.Insert (timePos, bottomBottomElfView.transform.DOPunchScale (new Vector3 (0, -0.333f, 0), 0.14f, 10, 1));
						}
					}
					seq.Insert (timePos, tf.DOPunchScale (new Vector3 (0, -0.667f, 0), 0.14f, 10, 1));
				}
			}
		}

		//左右调整小球位置
		private void AdjustHorizontalPosition ()
		{
			ElfView elf;
			// Starts after everything already in the sequence, that is, once the falls end.
			float fallStartTime = _seq.Duration (true);
			// Columns 5 down to 0 slide right and columns 6 up to 9 slide left, closing empty
			// columns toward the middle.
			int baseColumn = 5;
			int verticalIndex = 0;
			int emptyCount = 0;
			int k = baseColumn;
			while (k >= 0) {
				elf = battleManager.view.GetActiveElfView (BattleView.GetElfKey (k, verticalIndex));
				// A missing elf ends the column; the column counts as empty only if row 0 is
				// missing, because the fall pass has already settled elves at the bottom.
				if (elf == null) {
					if (verticalIndex == 0) {
						emptyCount++;
					}
					k--;
					verticalIndex = 0;
					continue;
				}
				if (emptyCount > 0) {
					_seq.Insert (fallStartTime, elf.transform.DOLocalMoveX (elf.transform.localPosition.x + BattleConstants.ELF_POSITION_OFFSET.x * emptyCount, emptyCount * BattleConstants.ELF_FALL_SPEED, false));
					// Moving right by emptyCount columns adds emptyCount × ELF_XY_DIV_NUM to the
					// key; column 3 next to one empty column becomes column 4.
					battleManager.view.ChangeActiveElfKey (elf, elf.elfKey + emptyCount * BattleConstants.ELF_XY_DIV_NUM);
				}
				verticalIndex++;
			}
			baseColumn = 6;
			verticalIndex = 0;
			emptyCount = 0;
			k = baseColumn;
			while (k <= 9) {
				elf = battleManager.view.GetActiveElfView (BattleView.GetElfKey (k, verticalIndex));
				if (elf == null) {
					if (verticalIndex == 0) {
						emptyCount++;
					}
					k++;
					verticalIndex = 0;
					continue;
				}
				if (emptyCount > 0) {
					_seq.Insert (fallStartTime, elf.transform.DOLocalMoveX (elf.transform.localPosition.x - BattleConstants.ELF_POSITION_OFFSET.x * emptyCount, emptyCount * BattleConstants.ELF_FALL_SPEED, false));
					battleManager.view.ChangeActiveElfKey (elf, elf.elfKey - emptyCount * BattleConstants.ELF_XY_DIV_NUM);
				}
				verticalIndex++;
			}
		}

		//某行或者某列球球播放完苏碎，消除动画后
		private void OnCombineComplete ()
		{
			// The normal mode goes back to idle, other modes fill the board first.
			if (battleManager.levelInfo.mode == BattleConstants.BattleMode.normal) {
				_goalState = BattleConstants.FSMState.IDLE;
			} else {
				_goalState = BattleConstants.FSMState.FILL;
			}
		}
			
		public MagicGirlAvatar magicGirlAvatar {
			get {
				return battleManager.view.magicgirlAvatar;
			}
		}

		public MonsterAvatar monsterAvatar {
			get {
				return battleManager.view.monsterAvatar;
			}
		}

		//魔法公主/怪兽的动画播放与血量变动
		private void PlayAvatarAnims (int cleanNum)
		{
			magicGirlAvatar.ActIdile ();
			// For combos of 5 or more, the monster shows surprise first and the attack runs in
			// that animation's callback; smaller combos attack at once.
			if (cleanNum >= 5) {
				battleManager.view.monsterAvatar.ActSurprise (() => {
					PlayAttackAnim (cleanNum);
				});
			} else {
				if (!battleManager.achieveGoal) {
					monsterAvatar.ActIdile ();
				} else {
					monsterAvatar.ActPersistentAngry ();
				}
				PlayAttackAnim (cleanNum);
			}
		}

		//魔法公主、怪兽的攻击/反击动画效果
		private void PlayAttackAnim (int cleanNum)
		{
			magicGirlAvatar.ActSlightAttack (() => {
				magicGirlAvatar.ActHappy ();
				monsterAvatar.ActUnderSlightAttack (() => {
					monsterAvatar.ActAngry (() => {
						if (!battleManager.achieveGoal) {
							monsterAvatar.ActIdile ();
						} else {
							monsterAvatar.ActPersistentAngry ();
						}
					});
					// Applied when the hit lands: the HP shown is the score minus the level's
					// score2.
					monsterAvatar.ChangeHp (battleManager.score - battleManager.levelInfo.score2);
				});
			});
			// Set immediately, while the chained callbacks above run later.
			if (!battleManager.achieveGoal) {
				monsterAvatar.ActIdile ();
			} else {
				monsterAvatar.ActPersistentAngry ();
			}
		}

		//消除球球时的特效
		private void AddElfCleanEffect (ElfView elf, int idx)
		{
			// Staggered by 0.1s per combo index; the fourth elf (idx 3) starts its effects at 0.3s
			// and bursts at 0.15s.
			float delayTime = idx * 0.1f;
			int fxBallType = elf.elfType;
			if (elf.isItem) {
				// Item elves borrow a random ball effect type from 1 to 5.
				fxBallType = Utils.RandomEnum<int> (new int[] {
					1,
					2,
					3,
					4,
					5
				});
			}
			PlayFxCellBall (fxBallType, elf.transform.localPosition, delayTime);
			_seq.InsertCallback (delayTime * 0.5f, () => {
				battleManager.view.PlayCleanElfAnim (elf.elfType, elf.transform.localPosition);
				elf.Dispose ();
				SoundManager.GetInstance ().PlayBurstCellsSound ();
			});
			// The flying score grows with position in the combo: SCORE_PER_CELL_ELF × idx + 5.
			battleManager.view.PlayFlyingScoreAnim (Constants.SCORE_PER_CELL_ELF * idx + 5, elf.transform.localPosition, delayTime, ref _effectSeq);
		}			

		//移动小球的特效
		private void PlayFxCellBall (int type, Vector3 localFrom, float delay)
		{
			Queue<ParticleSystem> pool = battleManager.view.GetSleepFxBallAnimPool (type);	
			// An instance is created when this type's pool is empty, so the dequeue below finds
			// one.
			if (pool.Count == 0) {
				GameObject fxBall = GameObject.Instantiate (battleManager.view.cellFxBallHolder [type]);
				pool.Enqueue (fxBall.GetComponent<ParticleSystem> ());
				fxBall.transform.SetParent (battleManager.view.elfContainerTF);
				fxBall.transform.localScale = Vector3.one;
			}
			ParticleSystem fxBallPsys = pool.Dequeue ();
			fxBallPsys.gameObject.SetActive (true);
			Transform tf = fxBallPsys.transform;
			tf.localPosition = localFrom + new Vector3 (31.5f, 31, 1);
			// Each axis has its own easing, so the ball flies on a curve.
			_effectSeq.Insert (delay, tf.DOLocalMoveX (125f, 1f).SetEase (Ease.InSine).SetAutoKill (false));
			_effectSeq.Insert (delay, tf.DOLocalMoveY (772f, 1f).SetEase (Ease.InExpo).SetAutoKill (false));
			// Recycled 2s after its delay; the pool keeps at most 5 and destroys the rest.
			_effectSeq.InsertCallback (delay + 2, () => {
				fxBallPsys.gameObject.SetActive (false);
				if (pool.Count < 5)
					pool.Enqueue (fxBallPsys);
				else
					GameObject.Destroy (fxBallPsys.gameObject);
			});
		}

		private void PlayFlyingTxtAnim (int cleanNum)
		{
			var anim = battleManager.view.flyingTxtAnim;
			anim.gameObject.SetActive (true);
			anim.Reset ();
			// Same thresholds as CreateItemElf: 12 or more, 10 or more, 8 or more, otherwise good
			// (Enter calls this only from 5).
			if (cleanNum >= 12) {
				anim.AnimationName = "unbelievable";
				SoundManager.GetInstance ().PlayUnbelievableSound ();
			} else if (cleanNum >= 10) {
				anim.AnimationName = "perfect";
				SoundManager.GetInstance ().PlayPerfectSound ();
			} else if (cleanNum >= 8) {
				anim.AnimationName = "great";
				SoundManager.GetInstance ().PlayGreatSound ();
			} else {
				anim.AnimationName = "good";
				SoundManager.GetInstance ().PlayGoodSound ();
			}
			// The handler removes itself on completion and hides the animation.
			anim.state.Complete += OnFlyingTxtAnimComplete;
		}

		private void OnFlyingTxtAnimComplete (Spine.AnimationState state, int trackIndex, int loopCount)
		{
			state.Complete -= OnFlyingTxtAnimComplete;
			battleManager.view.flyingTxtAnim.gameObject.SetActive (false);
		}

		//检查是否有可以产生新的道具
		private void CreateItemElf (int cleanCount, int elfKey)
		{
			int itemType = -1;
			// A 9-elf combo gives MAGIC_CROSS; fewer than 5 gives no item, and _itemElf stays as
			// it was.
			if (cleanCount >= 12) {
				itemType = BattleConstants.ElfType.MAGIC_ONE_STAR;
			} else if (cleanCount >= 10) {
				itemType = BattleConstants.ElfType.MAGIC_VORTEX;
			} else if (cleanCount >= 8) {
				itemType = BattleConstants.ElfType.MAGIC_CROSS;
			} else if (cleanCount >= 5) {
				itemType = BattleConstants.ElfType.MAGIC_BOMB;
			}
			if (itemType > -1) {
				_itemElf = battleManager.view.GetNewElf (itemType);
				_itemElf.elfKey = elfKey;
				_itemElf.transform.localPosition = BattleView.GetElfPosition (elfKey);
			}
		}
	}
}
