// The game's own balance window: balance, minimum and the withdraw request.
using UnityEngine.UI;

/// <summary>
/// Shows the player's balance and the withdrawal minimum, and asks the server to withdraw the whole
/// balance once it reaches that minimum. The balance label is refreshed when the window opens and
/// on each MoneyTotalChange event raised while the window is enabled. A successful request closes
/// this window and opens WithdrawWindow.
/// </summary>
public class BalanceWindow : WindowView
{
    Text balanceText;
    Text minText;

    protected override void OnAwake()
    {
        balanceText = Find<Text>("Content/Balance");
        minText = Find<Text>("Content/Min");
        Find<Button>("Content/WithdrawBtn").onClick.AddListener(OnClickWithdraw);
        Find<Button>("Content/CloseBtn").onClick.AddListener(() => Close());
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The handler is added here and removed in OnDisable, so a disabled window keeps no
        // handler on the static event.
        GameRunData.MoneyTotalChange += RefreshBalance;
    }

    void OnDisable()
    {
        GameRunData.MoneyTotalChange -= RefreshBalance;
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);
        RefreshBalance();
        minText.text = $"满{GameRunData.minimumWithdrawal:0.00}元可提现";
    }

    /// <summary>
    /// The event's amount is ignored, and the label always reads GameRunData.moneyTotal with two
    /// decimals (12.5 shows ￥12.50). The default of 0 lets OnOpen call this without an argument.
    /// </summary>
    void RefreshBalance(float money = 0)
    {
        balanceText.text = "￥" + GameRunData.moneyTotal.ToString("0.00");
    }

    void OnClickWithdraw()
    {
        if (GameRunData.moneyTotal < GameRunData.minimumWithdrawal)
        {
            PanelSystem.Instance.OpenWindow<TipWindow>($"余额不足{GameRunData.minimumWithdrawal:0.00}元，无法提现");
            return;
        }
        // The loading overlay ends in the callback whatever the result, but on failure the window
        // stays open.
        LoadingWidget.LoadStart();
        GameLogic.RequsetWithdraw(GameRunData.moneyTotal, ok =>
        {
            LoadingWidget.LoadEnd();
            if (ok)
            {
                Close();
                PanelSystem.Instance.OpenWindow<WithdrawWindow>();
            }
        });
    }
}
