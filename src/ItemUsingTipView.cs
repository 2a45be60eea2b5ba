/*
 * Asks the player to confirm using an item. Show picks the bomb or bottle content and wires the
 * confirm and cancel buttons to onClose(true) or onClose(false). For the bottle, five colour
 * buttons each report their elf type through onElfSelect. ShowSelectableElfColor hides the button
 * whose colour the target elf already has.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ItemUsingTipView : MonoBehaviour
{
	public SoundManager soundManager { get { return SoundManager.GetInstance (); } }

	[SerializeField]
	GameObject _btnSubmit;
	[SerializeField]
	GameObject _btnCancel;

	[SerializeField]
	GameObject _bombContent;
	[SerializeField]
	GameObject _bottleContent;

	[SerializeField]
	GameObject _btnRedElf;
	[SerializeField]
	GameObject _btnYellowElf;
	[SerializeField]
	GameObject _btnBlueElf;
	[SerializeField]
	GameObject _btnGreenElf;
	[SerializeField]
	GameObject _btnPurpleElf;

	public Callback<bool> onClose;
	public Callback<int> onElfSelect;

	void Start ()
	{
		this.transform.SetAsLastSibling ();
	}

	void Update ()
	{
	}

	public void Show (int itemType)
	{
		// Handlers are assigned with =, so calling Show again replaces them instead of stacking
		// duplicates.
		EventListener.Get (this._btnSubmit).onClick = (go, data) => {
			this.soundManager.PlayBtn2Sound ();

			onClose (true);
		};
		EventListener.Get (this._btnCancel).onClick = (go, data) => {
			this.soundManager.PlayBtn2Sound ();

			onClose (false);
		};

		// Item types other than bomb and bottle leave both content panels as they were.
		switch (itemType) {
		case Constants.Item.bomb:
			this._bombContent.SetActive (true);
			break;

		case Constants.Item.bottle:
			this._bottleContent.SetActive (true);

			// Colour buttons report through onElfSelect without playing the button sound and
			// without closing.
			EventListener.Get (this._btnRedElf).onClick = (go, data) => {
				onElfSelect (BattleConstants.ElfType.RED); // 红色
			};
			EventListener.Get (this._btnYellowElf).onClick = (go, data) => {
				onElfSelect (BattleConstants.ElfType.YELLOW); // 黄色

			};
			EventListener.Get (this._btnBlueElf).onClick = (go, data) => {
				onElfSelect (BattleConstants.ElfType.BLUE); // 蓝色

			};
			EventListener.Get (this._btnGreenElf).onClick = (go, data) => {
				onElfSelect (BattleConstants.ElfType.GREEN); // 绿色

			};
			EventListener.Get (this._btnPurpleElf).onClick = (go, data) => {
				onElfSelect (BattleConstants.ElfType.PURPLE); // 紫色

			};

			break;
		}
	}

	public void ShowSelectableElfColor (int orginalElfType)
	{
		// Each button is active unless its type equals orginalElfType; a type matching none of the
		// five leaves all buttons visible.
		this._btnRedElf.SetActive (BattleConstants.ElfType.RED != orginalElfType);
		this._btnYellowElf.SetActive (BattleConstants.ElfType.YELLOW != orginalElfType);
		this._btnBlueElf.SetActive (BattleConstants.ElfType.BLUE != orginalElfType);
		this._btnGreenElf.SetActive (BattleConstants.ElfType.GREEN != orginalElfType);
		this._btnPurpleElf.SetActive (BattleConstants.ElfType.PURPLE != orginalElfType);
	}
}
