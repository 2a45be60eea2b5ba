/*
 * Drives one board elf. In normal battles it plays Spine animations: idle, blink, disappear and an
 * eight-way look. In bonus battles the skeleton is disabled and a sprite from the battle view's
 * bonusCellHolder, picked by elf type, is shown instead. hasAnim gates every animation method on
 * the battle type, and the elfType setter swaps the sprite in bonus mode. Animation names are
 * built from the elf type's colour name and kept in a static cache shared by all instances.
 * Dispose parks an elf off-screen in the SLEEP state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BattleFSM;

public class ElfView : MonoBehaviour
{
	int _elfType;
	public int elfKey;

	public float lastTweenTime;

	public bool forceClean;

	/// <summary>
	/// 动画
	/// </summary>
	[SerializeField]
	SkeletonAnimation _elfAnim;
	MeshRenderer _animRenderer;
	/// <summary>
	/// 贴图
	/// </summary>
	[SerializeField]
	SpriteRenderer _facade;

	Transform _animTF;

	/// <summary>
	/// Types that the combinable property accepts; membership is a plain list lookup, so order does
	/// not matter.
	/// </summary>
	public static List<int> combinableElfTypes = new List<int> {
		3,
		4,
		5,
		1,
		2,
	};

	/// <summary>
	/// Types for which isItem reports true.
	/// </summary>
	public static List<int> itemElfTypes = new List<int> {
		7,
		8,
		9,
		10,
		11,
		12,
		13
	};

	// 方便直接调用动画 缓存- 小精灵类型 换头像可以用
	public static readonly string[] cellElfTypeNames = {
		string.Empty, "hong", "huang", "lan", "lv", "zi"
	};
	/// <summary>
	/// Cache keys multiply the elf type by 1, 10, 100, 1000 or 10000 according to the animation
	/// kind, and look names add the direction, so type 2 looking in direction 3 uses key 2003.
	/// </summary>
	static Dictionary<int, string> animNameCache = new Dictionary<int, string> ();

	/// <summary> 播放小精灵出现动态 </summary>
	public void Show ()
	{
		this.gameObject.SetActive (true);

		// Bonus battles show the static sprite and switch the skeleton off, as the elfType setter
		// also does.
		if (BattleFSMManager.GetInstance ().battleType == BattleConstants.BattleType.bonus) {
			this._facade.gameObject.SetActive (true);
			this._elfAnim.enabled = false;
		}

		this.forceClean = false;
	}

	/// <summary> 小精灵待机动画 </summary>
	public void Idle ()
	{
		// Type 0 maps to the empty entry of cellElfTypeNames, so only positive types get an idle
		// loop. The slots are reset to setup pose first so a previous animation's slot state does
		// not carry over.
		if (this._elfType > 0 && this.hasAnim) {
			this._elfAnim.gameObject.SetActive (true);
			this._elfAnim.skeleton.SetSlotsToSetupPose ();
			this._elfAnim.state.SetAnimation (0, this.idleAnimName, true);
		}
	}

	/// <summary> 眨眼动画 </summary>
	public void Blink (float delay)
	{
		if (this.hasAnim) {
			this._elfAnim.state.AddAnimation (0, this.blinkAnimName, false, delay);
		}
	}

	/// <summary> 小精光消失 </summary>
	public void Disappear ()
	{
		if (this.hasAnim) {
			// Clearing track 0 drops any queued blink or look, so the disappear clip plays at
			// once.
			this._elfAnim.state.ClearTrack (0);
			this._elfAnim.state.SetAnimation (0, this.disappearAnimName, false);
		}
	}

	/// <summary> 看着目标方向的动画 </summary>
	public void Look (int targetX, int targetY, float revertDelay)
	{
		if (!this.hasAnim) {
			return;
		}

		// elfKey is split into selfY = key % 10000 (the row) and selfX = key minus selfY, so a key of
		// 30005 gives selfY 5 and selfX 30000.
		int selfY = this.elfKey % BattleConstants.ELF_XY_DIV_NUM;
		int selfX = this.elfKey - selfY;

		int lookDirectionType = 0;
		// selfX is compared with targetX and selfY with targetY, giving eight directions numbered
		// 1 to 8; if both values are equal, nothing plays.
		if (selfX == targetX && selfY < targetY) {
			lookDirectionType = 1;
		} else if (selfX < targetX && selfY < targetY) {
			lookDirectionType = 2;
		} else if (selfX < targetX && selfY == targetY) {
			lookDirectionType = 3;
		} else if (selfX < targetX && selfY > targetY) {
			lookDirectionType = 4;
		} else if (selfX == targetX && selfY > targetY) {
			lookDirectionType = 5;
		} else if (selfX > targetX && selfY > targetY) {
			lookDirectionType = 6;
		} else if (selfX > targetX && selfY == targetY) {
			lookDirectionType = 7;
		} else if (selfX > targetX && selfY < targetY) {
			lookDirectionType = 8;
		} else {
			// 方向未知
			return;
		}

		// The look clip replaces whatever is on track 0, then the look-back clip is queued twice
		// behind it with delays of 0.1 and 0.2 seconds.
		this._elfAnim.state.ClearTrack (0);
		this._elfAnim.state.SetAnimation (0, this.getLookAnimName (lookDirectionType), false);
		this._elfAnim.state.AddAnimation (0, this.getLookBackAnimName (lookDirectionType), false, 0.1f);
		this._elfAnim.state.AddAnimation (0, this.getLookBackAnimName (lookDirectionType), false, 0.2f);
	}

	public void Dispose ()
	{
		this.elfType = BattleConstants.ElfType.SLEEP;

		// Moving to x 9999 puts the elf far outside the board before it is hidden.
		this.transform.localPosition = new Vector3 (9999, 0, 0);
		this.gameObject.SetActive (false);
	}

	public void SetFacadeOrder (int order)
	{
		// The MeshRenderer is looked up once and reused on later calls.
		if (this._animRenderer == null) {
			this._animRenderer = this._elfAnim.GetComponent<MeshRenderer> ();
		}
		this._animRenderer.sortingOrder = order;
	}

	/* Properties */
	public int elfType {
		get {
			return this._elfType;
		}
		set {
			this._elfType = value;

			if (BattleFSMManager.GetInstance().battleType == BattleConstants.BattleType.bonus) {
				if (this._elfType > 0) {
					// The sprite is replaced only for positive types; any other type keeps the
					// previous sprite.
					this._facade.sprite = BattleFSMManager.GetInstance ().view.bonusCellHolder [this._elfType];
				}
				this._facade.gameObject.SetActive (true);
				this._elfAnim.enabled = false;
			}
		}
	}

	public bool hasAnim
	{
		get{
			return BattleFSMManager.GetInstance().battleType == BattleConstants.BattleType.normal;
		}
	}

	public Transform animTF {
		get {
			if (this._animTF == null) {
				this._animTF = this._elfAnim.transform;
			}
			return this._animTF;
		}
	}

	public bool isSleep {
		get {
			return this._elfType == BattleConstants.ElfType.SLEEP;
		}
	}

	public bool combinable {
		get {
			return combinableElfTypes.Contains (this.elfType);
		}
	}

	public bool isItem {
		get {
			return itemElfTypes.Contains (this.elfType);
		}
	}

	// get cached name
	string idleAnimName {
		get {
			string animName;
			int nameKey = this._elfType;
			if (!ElfView.animNameCache.TryGetValue (nameKey, out animName)) {
				// For type 1 this builds "1fk_" + "hong" + 1, giving 1fk_hong1.
				animName = "1fk_" + ElfView.cellElfTypeNames [this._elfType] + 1;
				ElfView.animNameCache.Add (nameKey, animName);
			}
			return animName;
		}
	}

	string blinkAnimName {
		get {
			string animName;
			int nameKey = this._elfType * 10;
			if (!ElfView.animNameCache.TryGetValue (nameKey, out animName)) {
				animName = "1fk_" + ElfView.cellElfTypeNames [this._elfType] + 2;
				ElfView.animNameCache.Add (nameKey, animName);
			}
			return animName;
		}
	}

	string disappearAnimName {
		get {
			string animName;
			int nameKey = this._elfType * 100;
			if (!ElfView.animNameCache.TryGetValue (nameKey, out animName)) {
				animName = string.Format ("1fk_{0}4", Constants.cellElfTypeNames [this._elfType]);
				ElfView.animNameCache.Add (nameKey, animName);
			}
			return animName;
		}
	}

	string getLookAnimName (int directionType)
	{
		string animName;
		int nameKey = this._elfType * 1000 + directionType;
		if (!ElfView.animNameCache.TryGetValue (nameKey, out animName)) {
			// The name is the type's colour name from Constants.cellElfTypeNames followed by an
			// underscore and the direction; the look-back name below repeats the direction, so
			// direction 3 ends in _3_3.
			animName = "1fk_" + Constants.cellElfTypeNames [this._elfType] + "_" + directionType;
			ElfView.animNameCache.Add (nameKey, animName);
		}
		return animName;
	}

	string getLookBackAnimName (int directionType)
	{
		string animName;
		int nameKey = this._elfType * 10000 + directionType;
		if (!ElfView.animNameCache.TryGetValue (nameKey, out animName)) {
			animName = "1fk_" + Constants.cellElfTypeNames [this._elfType] + "_" + directionType + "_" + directionType;
			ElfView.animNameCache.Add (nameKey, animName);
		}
		return animName;
	}
}
