/*
 * Shows the end-of-round panel in one of three layouts, chosen by the integer at index 0 of the
 * object array passed to OnOpen: 0 for a cleared level, 1 for a failed one and 2 for buying power.
 * Awake finds every child by fixed path and wires the buttons; the shared back, index and replay
 * buttons in each group share the same handlers. The win layout reads the answered question from
 * the same array, replays the last clip and offers an upgrade or a tip. The power layout
 * subscribes to the countdown event, and OnDisable removes that subscription and stops background
 * audio.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameSettleView : PanelView
{
    #region 先声明全部组件引用
    //通关
    GameObject winContent;
    //失败
    GameObject failContent;
    //体力
    GameObject powerContent;

    #region 成功
    RawImage soundBg;
    Text soundTipText;
    Toggle pauseToggle;
    Button upgradeBtn;
    Text winTipText;
    #endregion

    #region 失败
    Text failTipText;
    #endregion

    #region 体力购买
    Button videoBtn;
    Text timerText;
    #endregion

    Button backButton;

    #endregion

    void Awake()
    {
        // The local Transform shadows the field of the same name, and the field is assigned its
        // GameObject only after the lookups. Transform.Find returns null for a missing path, so a
        // missing child fails here.
        var failContent = transform.Find("FailContent");
        //回到主页
        ResgisterCommomBtn(failContent);
        failTipText = failContent.Find("Tip").GetComponent<Text>();
        this.failContent = failContent.gameObject;

        var winContent = transform.Find("WinContent");
        ResgisterCommomBtn(winContent);
        soundTipText = winContent.transform.Find("Sound/SoundTitle").GetComponent<Text>();
        soundBg = winContent.transform.Find("Sound/Backgroud/Image").GetComponent<RawImage>();
        pauseToggle = winContent.transform.Find("Sound/Pause").GetComponent<Toggle>();
        upgradeBtn = winContent.transform.Find("UpgradeBtn").GetComponent<Button>();
        winTipText = winContent.Find("UpgradeTip").GetComponent<Text>();
        this.winContent = winContent.gameObject;

        var powerContent = transform.Find("PowerContent");
        ResgisterCommomBtn(powerContent);

        videoBtn = powerContent.transform.Find("VideoBtn").GetComponent<Button>();
        timerText = powerContent.transform.Find("Timer").GetComponent<Text>();
        this.powerContent = powerContent.gameObject;

        backButton = this.Find<Button>("BackBtn");
        backButton.onClick.AddListener(OnClickBack);

        upgradeBtn.onClick.AddListener(OnClickBack);
        pauseToggle.onValueChanged.AddListener(OnClickPause);
        videoBtn.onClick.AddListener(OnClickVideo);
    }

    /// <summary>
    /// Each of the three buttons is optional. A Transform converts to false when Find found
    /// nothing, so only the buttons that exist get a listener. The index button also ends in
    /// OnClickBack.
    /// </summary>
    void ResgisterCommomBtn(Transform transform)
    {
        var backBtn = transform.Find("BackBtn");
        var indexBtn = transform.Find("IndexBtn");
        var playAgain = transform.Find("PlayAgain");
        if (backBtn)
        {
            backBtn.GetComponent<Button>().onClick.AddListener(OnClickBack);
        }
        if (indexBtn)
        {
            indexBtn.GetComponent<Button>().onClick.AddListener(OnClickIndex);
        }
        if (playAgain)
        {
            playAgain.GetComponent<Button>().onClick.AddListener(OnClickPlayAgin);
        }
    }

    protected override void OnOpen(object args = null)
    {
        // The array must hold a boxed int at index 0, or the cast throws. A mode outside 0 to 2
        // hides all three groups and runs no init method.
        var array = args as object[];
        var mode = (int)array[0];
        winContent.SetActive(mode == 0);
        failContent.SetActive(mode == 1);
        powerContent.SetActive(mode == 2);
        if (mode == 0)
        {
            InitWinView();
        }
        else if (mode == 1)
        {
            InitFailView();
        }
        else if (mode == 2)
        {
            InitPowerView();
        }
        // The red-bag window opens on top of whichever layout was just set up, in every mode.
        if (GameRunData.RedBagData != null && GameRunData.RedBagData.redbags > 0)
        {
            PanelSystem.Instance.OpenWindow<RedBoxView>();
        }

    }

    void OnEnable()
    {

        ShareAd.IfNeedShowBannerAd();
    }
    void OnDisable()
    {
        AudioManager.StopBackgroudAudio();
        // This matches the subscription in InitPowerView, so a hidden panel no longer writes to
        // timerText.
        GameRunData.frequencyCountDown -= OnFrequencyCountDown;
    }

    void InitWinView()
    {
        // Element 1 of _Args is read as the answered question. GameView puts the question there
        // for mode 0 and null for the failure modes.
        var question = (_Args as object[])[1] as QuestionData;
        // For singer "A" and title "B", the label reads "A 『B』".
        soundTipText.text = question.singer + " 『" + question.title + "』";

        HttpManager.LoadWebImage(question.picture, soundBg);
        var clip = GameRunData.currentAudioClip;
        if (clip != null)
        {
            // Setting isOn raises onValueChanged when the value changes, which runs
            // OnClickPause(false) before the clip is passed to PlayBackground here.
            pauseToggle.isOn = false;
            AudioManager.PlayBackground(clip);
        }

        string str = "";
        // Both are hidden first, so exactly one of them becomes visible below.
        winTipText.gameObject.SetActive(false);
        upgradeBtn.gameObject.SetActive(false);
        if (GameLogic.TryGetUpgradeString(out str))
        {
            //可升级
            upgradeBtn.gameObject.SetActive(true);
            upgradeBtn.transform.Find("Text").GetComponent<Text>().text = str;
            // The guide check uses the type of the record returned by Peek, so awardRecords must
            // not be empty at this point. The guide window highlights upgradeBtn with an empty
            // completion callback.
            if (GameLogic.NeedGuide(GameRunData.awardRecords.Peek().type))
            {
                Action callback = delegate ()
                {
                };
                PanelSystem.Instance.OpenWindow<HollowWindow>(new object[] { upgradeBtn.transform, callback });
            }
        }
        else
        {
            //不可升级
            winTipText.gameObject.SetActive(true);
            winTipText.text = GameLogic.GetMinKetString();
        }
    }

    void InitFailView()
    {
        failTipText.text = GameLogic.GetMinKetString();
    }

    void InitPowerView()
    {
        timerText.text = "00:00:00";
        // Each countdown tick updates timerText until the panel is hidden.
        GameRunData.frequencyCountDown -= OnFrequencyCountDown;
        GameRunData.frequencyCountDown += OnFrequencyCountDown;
    }


    void OnClickBack()
    {
        // The panel stack is cleared before MainView opens as a page.
        PanelSystem.Instance.Clean();
        PanelSystem.Instance.OpenPage<MainView>();
    }

    void OnClickIndex()
    {
        OnClickBack();
    }

    void OnClickPlayAgin()
    {
        GameLogic.PlayGame(false);
    }

    /// <summary>
    /// A true value means paused. False passes a null clip, which leaves the choice of what plays
    /// to AudioManager.
    /// </summary>
    void OnClickPause(bool value)
    {
        if (!value)
        {
            AudioManager.PlayBackground((AudioClip)null);
        }
        else
        {
            AudioManager.PauseBackgroundAudio();
        }
    }

    //体力购买

    void OnClickVideo()
    {
        // The loading indicator stays up until the first callback reports whether the video
        // loaded.
        LoadingWidget.LoadStart();

        ShareAd.LoadAutoShowRewardAd((succeed) =>
        {
            LoadingWidget.LoadEnd();

        }, (completed) =>
        {
            // Only a fully watched video requests more plays.
            if (!completed)
            {
                return;
            }
            LoadingWidget.LoadStart();
            GameLogic.RequsetGetFrequency((number) =>
            {
                LoadingWidget.LoadEnd();
                // A reply of 0 plays opens no window.
                if (number == 0) return;
                PanelSystem.Instance.OpenWindow<FrequencyWindow>(number);
            });

        }, 1);
    }

    void OnFrequencyCountDown(int time, bool completed)
    {
        if (!completed)
        {
            // Here time is read as milliseconds. For example, 90500 becomes 00:01:30.5 and prints
            // as "00:01:30.5000000", and 3600000 prints as "01:00:00".
            var span = new TimeSpan(
                0,
                0,
                0,
                0,
                time);
            timerText.text = span.ToString();
        }
        else
        {
            // When the countdown completes, the text shows the full marker if CheckFrequencyOver
            // is true, and zeros otherwise.
            timerText.text = GameLogic.CheckFrequencyOver() ? "已满" : "00:00:00";
        }

    }

}
