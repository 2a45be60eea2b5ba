/*
 * Pause menu for a battle, built on Start. It saves battle data, fills the record texts, wires the
 * three buttons, and shows either the normal item and record panels or the bonus item panel,
 * depending on battleType. Main leaves for StartView; bonus battles first ask
 * BonusQuitConfirmationView. Continue closes the menu. Retry clears the board and opens
 * SelectView, whose chosen stick is paid for with an item or diamonds before the first level
 * restarts. A money shortfall reported by SelectView opens a store or purchase view, and the stick
 * animation is hidden while that view is up.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BattleFSM;

public class PauseView : MonoBehaviour
{
    [SerializeField] private GameObject _normalItemPanel;
    [SerializeField] private GameObject _bonusItemPanel;
    [SerializeField] private GameObject _recordPanel;

    public Text maxPassLevel;
    public Text maxDMG;
    public Text bestScore;

    public GameObject btnMain;
    public GameObject btnRetry;
    public GameObject btnContinue;

    /// <summary>
    /// Child views this menu opened and still listens to; each is set back to null in its close
    /// handler, so null means not open.
    /// </summary>
    SelectView _selectView;
    LackDiamondConfirmationView _lackMoneyView;
    StoreView _storeView;
    BonusQuitConfirmationView _bonusQuitView;
    BPGoldCoin300View _bpCoin300View;

    public Callback onClose;

    #region encapsulation

    /// <summary>
    /// These properties fetch the singleton on every access and cache nothing.
    /// </summary>
    public ViewManager viewManager
    {
        get { return ViewManager.GetInstance(); }
    }

    public DataService dataService
    {
        get { return DataService.GetInstance(); }
    }

    public BattleFSMManager battleManager
    {
        get { return BattleFSMManager.GetInstance(); }
    }

    public SoundManager soundManager
    {
        get { return SoundManager.GetInstance(); }
    }

    public GameManager gameManager
    {
        get { return GameManager.GetInstance(); }
    }

    #endregion


    // Use this for initialization
    void Start()
    {
        // Show runs before the panel switch; the record texts are filled even for bonus battles,
        // where their panel is hidden.
        Show();
        if (battleManager.battleType == BattleConstants.BattleType.normal)
        {
            _normalItemPanel.SetActive(true);
            _recordPanel.SetActive(true);
            _bonusItemPanel.SetActive(false);
        }

        else
        {
            _normalItemPanel.SetActive(false);
            _recordPanel.SetActive(false);
            _bonusItemPanel.SetActive(true);
        }
    }

    #region show and hide

    void Show()
    {
        // SaveData runs before the texts are filled, so they show the values as they stand after
        // this save.
        battleManager.SaveData();
        maxPassLevel.text = dataService.bestScoreLevel.ToString();
        maxDMG.text = dataService.maxDmg.ToString();
        bestScore.text = dataService.bestScore.ToString();
        AddListeners();
        // Moving to last sibling draws the menu above the other UI under the same parent.
        transform.SetAsLastSibling();
    }

    void AddListeners()
    {
        EventListener.Get(btnMain).onClick += OnBtnMainClick;
        EventListener.Get(btnRetry).onClick += OnBtnRetryClick;
        EventListener.Get(btnContinue).onClick += OnBtnContinueClick;
    }

    void RemoveListeners()
    {
        EventListener.Get(btnMain).onClick -= OnBtnMainClick;
        EventListener.Get(btnRetry).onClick -= OnBtnRetryClick;
        EventListener.Get(btnContinue).onClick -= OnBtnContinueClick;
    }


    #endregion


    #region buttons

    void OnBtnMainClick(GameObject btn, PointerEventData data)
    {
        ReturnToMainView();
    }

    /// <summary>
    /// Public, so it can be called without a click; it removes the button listeners itself.
    /// </summary>
    public void ReturnToMainView()
    {
        RemoveListeners();
        if (battleManager.battleType == BattleConstants.BattleType.bonus)
        {
            // The null check stops a second confirmation dialog from opening while one is already
            // showing.
            if (_bonusQuitView == null)
            {
                _bonusQuitView = viewManager.ShowView<BonusQuitConfirmationView>("BonusQuitConfirmationView");
                _bonusQuitView.onClose += OnBonusQuitViewClose;
            }
        }
        else
        {
            GotoMain();
        }
        soundManager.PlayBtn2Sound();

    }

    void OnBonusQuitViewClose(bool quit)
    {
        _bonusQuitView.onClose -= OnBonusQuitViewClose;
        viewManager.CloseView(_bonusQuitView.gameObject);
        _bonusQuitView = null;

        if (quit)
        {
            GotoMain();
        }
        else
        {
            // Declining the quit resumes the battle: the owner's close handler closes this view.
            onClose();
        }
    }

    /// <summary>
    /// Order: close this menu, notify the owner, quit the battle, then open StartView. Bonus
    /// battles also scroll the start screen's earth.
    /// </summary>
    void GotoMain()
    {
        viewManager.CloseView(gameObject);
        onClose();
        battleManager.OnQuit();
        StartView startView = viewManager.ShowView<StartView>("StartView");
        if (battleManager.battleType == BattleConstants.BattleType.bonus)
        {
            startView.ScrollEarth(1, 0);
        }
    }

    void OnBtnRetryClick(GameObject btn, PointerEventData data)
    {
        RemoveListeners();
        // Visits every grid cell, column by column. Each active elf view found is removed from the
        // battle view and then disposed.
        for (int col = 0; col < BattleConstants.CellGrid.CAPACITY_WIDTH; col++)
        {
            for (int row = 0; row < BattleConstants.CellGrid.CAPACITY_HEIGHT; row++)
            {
                ElfView ev = battleManager.view.GetActiveElfView(BattleView.GetElfKey(col, row));
                if (ev != null)
                {
                    battleManager.view.DisposeElfView(ev);
                    ev.Dispose();
                }
            }
        }
        // The current FSM state is exited before SelectView opens, so the paused battle state does
        // not stay active underneath it.
        battleManager.fsmMachine.GetCurrentState().Exit();
        _selectView = viewManager.ShowView<SelectView>("SelectView");
        _selectView.onLackMoney += OnLackMoney;
        _selectView.onClose += OnSelectViewClose;
        soundManager.PlayBtn2Sound();
    }

    /// <summary>
    /// stickType 1 is free; 2 to 5 use one owned wand (items 5 to 8), else cost 100, 180, 240 and
    /// 300 diamonds. Any other value, e.g. 0, returns to the main screen without charging.
    /// </summary>
    void OnSelectViewClose(int stickType)
    {
        _selectView.onClose -= OnSelectViewClose;
        viewManager.CloseView(_selectView.gameObject);
        _selectView = null;
        // Example: stars with two starsStick items owned consumes one item, leaves one, and
        // diamonds are not touched; with none owned, StickPrice.stars is taken from diamonds
        // instead.
        switch (stickType)
        {
            case BattleConstants.StickType.common:
                break;
            case BattleConstants.StickType.stars:
                if (dataService.GetItemNum(Constants.Item.starsStick) > 0) dataService.ConsumeItem(Constants.Item.starsStick, 1);
                else dataService.diamond -= BattleConstants.StickPrice.stars;
                break;
            case BattleConstants.StickType.love:
                if (dataService.GetItemNum(Constants.Item.loveStick) > 0) dataService.ConsumeItem(Constants.Item.loveStick, 1);
                else dataService.diamond -= BattleConstants.StickPrice.love;
                break;
            case BattleConstants.StickType.angel:
                if (dataService.GetItemNum(Constants.Item.angelStick) > 0) dataService.ConsumeItem(Constants.Item.angelStick, 1);
                else dataService.diamond -= BattleConstants.StickPrice.angel;
                break;
            case BattleConstants.StickType.king:
                if (dataService.GetItemNum(Constants.Item.kingStick) > 0) dataService.ConsumeItem(Constants.Item.kingStick, 1);
                else dataService.diamond -= BattleConstants.StickPrice.king;
                break;
            default:
                // GotoMain calls onClose and closes this menu itself, so the return skips the
                // restart steps below.
                GotoMain();
                return;
        }
        // After payment the owner is notified, then this menu and the battle manager object are
        // closed before the first level is entered.
        onClose();
        viewManager.CloseView(gameObject);
        viewManager.CloseView(battleManager.gameObject);
        gameManager.EnterFirstLevel(stickType);
        // timeScale is set back to 1 last, so the new level runs at normal speed.
        Time.timeScale = 1;
    }


    void OnBtnContinueClick(GameObject btn, PointerEventData data)
    {
        // Continue removes its listeners, then closes the menu before calling onClose.
        RemoveListeners();
        viewManager.CloseView(gameObject);
        onClose();
        soundManager.PlayBtn2Sound();
    }

    #endregion

    #region lock cash

    /// <summary>
    /// Opens the diamond-shortage confirmation and hides the select view's stick animation; its
    /// answer is handled in OnLackMoneyViewClose.
    /// </summary>
    void ShowLackMoneyView()
    {
        _lackMoneyView = viewManager.ShowView<LackDiamondConfirmationView>("LackDiamondConfirmationView");
        _lackMoneyView.onClose += OnLackMoneyViewClose;
        if (_selectView != null)
        {
            _selectView.SetStickAnimVisible(false);
        }

    }

    void OnLackMoney(int costMoney)
    {
        // The ispBridge.blackPackage flag picks the purchase view instead of the general store;
        // costMoney does not affect the choice.
        if (SDKManager.GetInstance().ispBridge.blackPackage)
        {
            ShowBlackPackageGoldCoin300View();
        }
        else
        {
            ShowStoreView();
        }
    }

    void OnLackMoneyViewClose(bool yes)
    {
        _lackMoneyView.onClose -= OnLackMoneyViewClose;
        viewManager.CloseView(_lackMoneyView.gameObject);
        _lackMoneyView = null;

        // Yes leads on to the store, which hides the stick animation again; no brings the
        // animation back.
        if (yes)
        {
            ShowStoreView();
        }
        else
        {
            if (_selectView != null)
            {
                _selectView.SetStickAnimVisible(true);
            }
        }

    }

    void ShowStoreView()
    {
        _storeView = viewManager.ShowView<StoreView>("StoreView");
        _storeView.onClose += OnStoreViewClose;
        // While the store is open, its data updates refresh the battle view's diamond dashboard;
        // the handler is removed in OnStoreViewClose.
        _storeView.onDataUpdate += battleManager.view.UpdateDiamondDashBoard;
        if (_selectView != null)
        {
            _selectView.SetStickAnimVisible(false);
        }
    }

    void OnStoreViewClose()
    {
        _storeView.onClose -= OnStoreViewClose;
        _storeView.onDataUpdate -= battleManager.view.UpdateDiamondDashBoard;
        viewManager.CloseView(_storeView.gameObject);
        _storeView = null;
        if (_selectView != null)
        {
            _selectView.SetStickAnimVisible(true);
        }
    }

    void ShowBlackPackageGoldCoin300View()
    {
        _bpCoin300View = viewManager.ShowView<BPGoldCoin300View>("BPGoldCoin300View");
        _bpCoin300View.onClose += OnBlackPackageGoldCoin300ViewClose;
        if (_selectView != null)
        {
            _selectView.SetStickAnimVisible(false);
        }
    }

    void OnBlackPackageGoldCoin300ViewClose(bool yes)
    {
        _bpCoin300View.onClose -= OnBlackPackageGoldCoin300ViewClose;
        viewManager.CloseView(_bpCoin300View.gameObject);
        _bpCoin300View = null;
        if (_selectView != null)
        {
            _selectView.SetStickAnimVisible(true);
        }
        // The dashboard is refreshed whatever the answer, before any purchase is started.
        battleManager.view.UpdateDiamondDashBoard();

        if (yes)
        {
            SDKManager.GetInstance().ispBridge.Purchase(2);
        }
    }

    #endregion

}
