/*
 * Runs a two-step red-packet window: a receive panel with receive and skip buttons, then a money
 * panel with the awarded amount and back, play and withdraw buttons. The caller passes an
 * Action<bool> to OnOpen; it is invoked once, with true on back or play and false on skip, and it
 * is not invoked on withdraw. Receiving may first need a fully watched rewarded ad, then it spins
 * the button and requests the award. The two panels are swapped by fading their CanvasGroups.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class RedBoxView : WindowView
{
    Transform receiveContent;
    Transform moneyContent;

    CanvasGroup receiveGroup;
    CanvasGroup moneyGroup;

    Text numberText;

    Button receiveBtn;
    Button withdrawBtn;
    Button playGameBtn;

    Action<bool> receivedCompleted;

    private void Awake()
    {
        receiveContent = transform.Find("ReceiveContent");
        moneyContent = transform.Find("MoneyContent");

        receiveGroup = receiveContent.GetComponent<CanvasGroup>();
        moneyGroup = moneyContent.GetComponent<CanvasGroup>();

        receiveBtn = receiveContent.Find("ReceiveBtn").GetComponent<Button>();

        numberText = moneyContent.Find("Number").GetComponent<Text>();
        withdrawBtn = moneyContent.Find("WithdrawBtn").GetComponent<Button>();
        playGameBtn = moneyContent.Find("PlayGameBtn").GetComponent<Button>();

        receiveBtn.onClick.AddListener(OnClickReceive);
        withdrawBtn.onClick.AddListener(OnClickWidthdraw);
        playGameBtn.onClick.AddListener(OnClickPlayGame);

        receiveContent.Find("SkipBtn").GetComponent<Button>().onClick.AddListener(OnClickSkip);
        moneyContent.Find("BackBtn").GetComponent<Button>().onClick.AddListener(OnClickBack);
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);

        // Args that are not an Action<bool> leave the callback null, and the ?. calls below then
        // do nothing.
        receivedCompleted = args as Action<bool>;
        // Resets the rotation in case an earlier spin was cut short.
        receiveBtn.transform.rotation = Quaternion.identity;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Each showing starts on the receive panel with the money panel hidden, since OnDisable
        // set both alphas to zero.
        receiveGroup.alpha = 1;
        moneyContent.gameObject.SetActive(false);
    }

    protected void OnDisable()
    {
        receivedCompleted = null;
        // moneyGroup stays at zero until OpenBoxEffect fades it in after a successful receive.
        receiveGroup.alpha = moneyGroup.alpha = 0;
    }

    void OnClickBack()
    {
        GameRunData.RedBagData = null;
        // The callback is cleared right after it is invoked, so the caller is told only once.
        receivedCompleted?.Invoke(true);
        receivedCompleted = null;
        gameObject.SetActive(false);
    }

    void OnClickSkip()
    {
        GameRunData.RedBagData = null;
        receivedCompleted?.Invoke(false);
        receivedCompleted = null;
        gameObject.SetActive(false);
    }

    void OnClickReceive()
    {
        Debug.Log("OnClickReceive");

        // Shared receive step: it spins the button 360° around its local Y axis over 0.5 s, then
        // requests the packet, and the loading widget ends when the request answers.
        Action receiveLogic = () =>
        {
            LoadingWidget.LoadStart();
            receiveBtn.transform.DORotate(new Vector3(0, 360, 0), 0.5f, RotateMode.LocalAxisAdd)
            .onComplete += () =>
            {
                GameLogic.RequsetReceiveRedBag(GameRunData.RedBagData, (json) =>
                {
                    LoadingWidget.LoadEnd();
                    // A null reply leaves the receive panel in place, so the player can try again.
                    if (json == null)
                    {
                        return;
                    }
                    numberText.text = (json["award_money"]).ToString();
                    moneyContent.gameObject.SetActive(true);
                    // Fades the receive panel out and the money panel in over 0.2 s.
                    OpenBoxEffect(0, 1);
                });
            };
        };

        // A plain packet is received at once; a video packet needs a completed rewarded ad first.
        if (!GameRunData.RedBagData.videoRedBag)
        {
            receiveLogic();
            return;
        }

        LoadingWidget.LoadStart();
        //看过视频后再领取
        ShareAd.LoadAutoShowRewardAd((succeed) =>
        {
            // If no ad loads, the loading widget ends and a tip is shown; nothing is received.
            if (!succeed)
            {
                LoadingWidget.LoadEnd();

                PanelSystem.Instance.OpenWindow<TipWindow>("当前没有广告");
            }
        }, (completed) =>
        {
            LoadingWidget.LoadEnd();
            // The receive step runs only if the ad was watched to the end.
            if (completed) receiveLogic();
        }, 1);
    }

    void OpenBoxEffect(float alpha1, float alpha2)
    {
        float duration = 0.2f;
        receiveGroup.DOFade(alpha1, duration);
        moneyGroup.DOFade(alpha2, duration);
    }

    void OnClickWidthdraw()
    {
        // Withdraw clears the packet and closes the window without calling the callback.
        GameRunData.RedBagData = null;
        Close();
        PanelSystem.Instance.OpenWindow<BalanceWindow>();
    }

    void OnClickPlayGame()
    {
        OnClickBack();
    }
}
