/*
 * Runs one guess-the-song question. Opening the panel fills four option buttons, the level number
 * and the balance, then downloads the question's audio after a short delay and loops it, and
 * starts a hint pulse 3.5 seconds later. A tap on an option is judged correct when that option's
 * id equals the question id. The tap flashes the screen, reports through GameLogic.RequsetAnswer,
 * and one second after the reply opens GameSettleView with mode 0, 1 or 2. Hints use
 * GameRunData.hintNumber or a rewarded video. OnDisable undoes what OnOpen started: coroutines,
 * tweens, audio and the hint-count subscription.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameView : PanelView
{
    #region 需要的组件
    Transform content;
    Button backButton;
    Button indexButton;
    Button withdrawBtn;
    Button hintBtn;
    /// <summary>
    /// The array has fixed length four. Slot i is the i-th child of SoundChose, so a button's
    /// sibling index doubles as its option index.
    /// </summary>
    Button[] choseBtns = new Button[4];

    Toggle pauseToggle;
    Transform musicBackgroud;
    Text currentLevelText;

    AudioSource source;

    Image background;
    #endregion

    //声明颜色
    Color normalColor = new Color(1, 1, 1, 1);
    Color succeedColor = new Color(0.1484375f, 0.98828125f, 0.765625f, 1);
    Color failColor = new Color(0.984375f, 0.34375f, 0.3984375f, 1);

    void Awake()
    {
        content = transform.Find("Content");
        backButton = this.Find<Button>("BackBtn");
        indexButton = this.Find<Button>("Content/IndexBtn");
        withdrawBtn = this.Find<Button>("Content/WithdrawBtn");
        hintBtn = this.Find<Button>("Content/HintBtn");
        pauseToggle = this.Find<Toggle>("Content/Sound/Pause");
        musicBackgroud = transform.Find("Content/Sound/Backgroud");
        currentLevelText = this.Find<Text>("Content/LevelNum");
        background = this.Find<Image>("Background");

        source = transform.Find("Audio Source").GetComponent<AudioSource>();
        pauseToggle.onValueChanged.AddListener(OnClickPause);
        var choseTransform = transform.Find("Content/SoundChose");
        // The children of SoundChose must be in the same order as the question's options, because
        // onClickChose maps a click back through GetSiblingIndex.
        for (int i = 0; i < choseBtns.Length; i++)
        {
            choseBtns[i] = choseTransform.GetChild(i).GetComponent<Button>();
            UIEventTrigger.Get(choseBtns[i]).onClickWithObject = onClickChose;
        }

        backButton.onClick.AddListener(OnClickBack);
        indexButton.onClick.AddListener(OnClickBack);
        withdrawBtn.onClick.AddListener(OnClickWithdraw);
        hintBtn.onClick.AddListener(OnClickHint);
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);
        // The int parameter is ignored so that this method fits hintNumberChange. The count always
        // comes from GameRunData.hintNumber.
        RefresHintNum();
        UpdateChoseBtn(GameRunData.CurrentQuestion);
        // For level 5, the rich text is "第<size=70>5</size>关", which draws the number larger.
        currentLevelText.text = string.Format("第<size=70>{0}</size>关", GameRunData.CurrentLevel);
        // The "0.00" format always gives two decimals, so 12.5 shows as ￥12.50.
        withdrawBtn.transform.Find("Text").GetComponent<Text>().text = "￥" + GameRunData.moneyTotal.ToString("0.00");
        GameRunData.hintNumberChange += RefresHintNum;
        Debug.Log(string.Format("{0},{1}", GameRunData.CurrentQuestion.id, GameRunData.CurrentLevel));
        Debug.Log(GameRunData.CurrentQuestion.title + GameRunData.CurrentQuestion.singer + GameRunData.CurrentQuestion.audioUrl);
        StartCoroutine(IEPlayAudio());
    }

    void OnDisable()
    {
        // This cancels a pending IEPlayAudio, the 3.5-second hint wait and the one-second delay
        // before the settle page, if the panel is hidden first.
        StopAllCoroutines();
        StopMusic();
        source.clip = null;
        StopHitEffet();
        GameRunData.hintNumberChange -= RefresHintNum;


    }
    void RefresHintNum(int number = 0)
    {
        var tip = hintBtn.transform.Find("Tip");
        // The badge is hidden when no hints are left.
        tip.gameObject.SetActive(GameRunData.hintNumber > 0);
        tip.Find("Text").GetComponent<Text>().text = GameRunData.hintNumber.ToString();
    }


    //音频

    void PlayMusic(AudioClip clip = null)
    {
        // A null clip replays whatever the source already holds. A new clip is also stored in
        // GameRunData.currentAudioClip, which the win screen plays again.
        if (clip != null)
        {
            source.clip = clip;
            source.loop = true;
            GameRunData.currentAudioClip = clip;
        }
        source.Play();

        // The record image turns a relative -360 degrees every 5 seconds at constant speed,
        // looping forever, until StopMusic kills the tween.
        musicBackgroud.DORotate(new Vector3(0, 0, -360), 5.0f, RotateMode.LocalAxisAdd)
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Restart);
    }

    void StopMusic()
    {
        source.Pause();
        musicBackgroud.DOKill();
    }

    /// <summary>
    /// 更新选项栏
    /// </summary>
    /// <param name="question"></param>
    void UpdateChoseBtn(QuestionData question)
    {
        ResetChoseBtnState();//先重置选项栏状态  
        var options = question.options;
        // The question may have at most four options, or the index overflows choseBtns. Buttons
        // beyond options.Length keep their previous text.
        for (int i = 0; i < options.Length; i++)
        {
            choseBtns[i].transform.Find("Text").GetComponent<Text>().text = options[i].title;
        }
    }

    void ResetChoseBtnState()
    {
        foreach (var item in choseBtns)
        {
            // Killing tweens stops any hint pulse that HintAnswer started on the button, and the
            // colour and scale go back to rest.
            item.transform.DOKill();
            item.image.color = normalColor;
            item.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// 点击选项栏按钮
    /// </summary>
    /// <param name="object"></param>
    void onClickChose(GameObject @object)
    {
        StopMusic();
        ResetChoseBtnState();//先重置选项栏状态  

        // The sibling index works as the option index because Awake filled choseBtns in child
        // order.
        int index = @object.transform.GetSiblingIndex();
        var answer = GameRunData.CurrentQuestion.options[index];
        //判断是否答对
        bool succeed = GameRunData.CurrentQuestion.id == answer.id;

        if (succeed)
        {
            PlaySueeccdEffect();
            //播放动画
            var btn = choseBtns[index];
            btn.image.DOColor(succeedColor, 0.1f);
        }
        else
        {
            PlayDefeatedEffect();
            var btn = choseBtns[index];
            btn.image.DOColor(failColor, 0.1f);
        }
        LoadingWidget.LoadStart();
        GameLogic.RequsetAnswer(GameRunData.CurrentQuestion.id, answer.id, GameRunData.CurrentLevel, succeed, (isLocalModel) =>
        {
            LoadingWidget.LoadEnd();
            //胜利&&失败
            int type = 0;
            QuestionData question = null;
            if (!succeed)
            {

                // A wrong answer opens mode 1 while plays remain, and mode 2, the power purchase
                // layout, when frequency is 0. The question stays null in both cases.
                type = GameRunData.frequency > 0 ? 1 : 2;
            }
            else
            {
                // The question is captured before MoveNextQuestion, so the settle page shows the
                // song that was just answered, not the next one.
                question = GameRunData.CurrentQuestion;
                //移动到下一关卡
                GameLogic.MoveNextQuestion();
            }
            // The one-second wait lets the flash and colour tween finish before the page changes.
            // OnDisable's StopAllCoroutines cancels the wait.
            StartCoroutine(_Open());
            IEnumerator _Open()
            {
                yield return new WaitForSeconds(1f);
                // The array layout matches what GameSettleView expects: the mode first, then the
                // question.
                PanelSystem.Instance.OpenPage<GameSettleView>(new object[] { type, question });

            }
        });
    }

    /// <summary>
    /// 选择错误时特效
    /// </summary>
    void PlayDefeatedEffect()
    {
        var effectTime = 0.5f;
        // The background turns fully transparent red, fades to 0.2 alpha over 0.25 s and back to 0
        // over 0.25 s. The shake is inserted at time 0, so it runs alongside both fades for the
        // full 0.5 s.
        background.color = new Color(1, 0, 0, 0);
        var fadeIn = background.DOFade(0.2f, effectTime / 2f);
        var fadeOut = background.DOFade(0f, effectTime / 2f);

        // The arguments are 0.5 s duration, strength 15 on x and y, vibrato 10, randomness 90, no
        // snapping, and fade out enabled.
        var shake = content.DOShakePosition(effectTime, new Vector3(15, 15, 0), 10, 90, false, true);
        var sequence = DOTween.Sequence();
        sequence.Append(fadeIn);
        sequence.Append(fadeOut);
        sequence.Insert(0, shake);
        sequence.Play();

        AudioManager.PlayAudioEffect("error");
    }
    /// <summary>
    /// 选择正确特效
    /// </summary>
    void PlaySueeccdEffect()
    {
        var effectTime = 0.5f;
        // This is the same 0.5 s fade in and out as the defeat effect, tinted green and without
        // the shake.
        background.color = new Color(0, 1, 0, 0);
        var fadeIn = background.DOFade(0.2f, effectTime / 2.0f);
        var fadeOut = background.DOFade(0f, effectTime / 2.0f);

        var sequence = DOTween.Sequence();
        sequence.Append(fadeIn);
        sequence.Append(fadeOut);

        sequence.Play();
        AudioManager.PlayAudioEffect("success");
    }

    void PlayHintEffect()
    {
        // ChangeStartValue makes the loop swing between 0.9 and 1.1 scale, 0.5 s each way, until
        // StopHitEffet kills it.
        var tween = hintBtn.transform.DOScale(Vector3.one * 1.1f, 0.5f)
            .SetLoops(-1, LoopType.Yoyo);
        tween.ChangeStartValue(Vector3.one * 0.9f);
        tween.Play();
    }

    void StopHitEffet()
    {
        hintBtn.transform.DOKill();
        // The scale is reset because killing the tween leaves it wherever the pulse stopped.
        hintBtn.transform.localScale = Vector3.one;
    }

    void OnClickBack()
    {
        // Unlike the settle panel's back action, this opens MainView without calling Clean first.
        PanelSystem.Instance.OpenPage<MainView>();
    }

    void OnClickPause(bool value)
    {
        // A true value means paused. Un-pausing calls PlayMusic with no clip, which restarts the
        // current clip and the record spin.
        if (value)
        {
            StopMusic();
        }
        else
        {
            PlayMusic();

        }
    }

    void OnClickWithdraw()
    {
        PanelSystem.Instance.OpenWindow<BalanceWindow>();
    }

    void OnClickHint()
    {
        // This stops the button pulse and the pending 3.5-second coroutine, so the pulse cannot
        // start after the hint is used.
        hintBtn.transform.DOKill();
        StopCoroutine(hintCoroutine);
        Action hintLogic = () =>
        {
            HintAnswer();
            GameLogic.RequsetHint();
        };
        // A stored hint is spent immediately. Without one, the hint needs a fully watched rewarded
        // video.
        if (GameRunData.hintNumber > 0)
        {
            hintLogic();
        }
        else
        {
            LoadingWidget.LoadStart();
            ShareAd.LoadAutoShowRewardAd((succeed) =>
            {
                LoadingWidget.LoadEnd();
                // If the video loaded, the hint is granted in the second callback once it has been
                // watched. Otherwise the player gets a no-video tip.
                if (succeed) return;//加载成功
                PanelSystem.Instance.OpenWindow<TipWindow>("抱歉当前没有视频");
            }, (completed) =>
            {
                // The hint logic runs only after a complete watch. A skipped video gives nothing.
                if (completed) hintLogic();
            }, 1);
        }

    }

    /// <summary>
    /// The loop leaves index at the position of the option whose id equals the question id. The
    /// RectTransform is returned so that the guide window can highlight that button.
    /// </summary>
    RectTransform HintAnswer()
    {
        int index = 0;
        var options = GameRunData.CurrentQuestion.options;
        for (int i = 0; i < options.Length; i++)
        {
            if (options[i].id == GameRunData.CurrentQuestion.id)
            {
                break;
            }
            index++;
        }
        var btn = choseBtns[index];
        // The button is set green and pulsed between 0.8 and 1.1 scale every 0.7 s.
        // ResetChoseBtnState undoes both on the next choice.
        btn.image.color = new Color(0, 1, 0);//先设置绿色
        var tween = btn.transform.DOScale(Vector3.one * 1.1f, 0.7f)
            .SetLoops(-1, LoopType.Yoyo);
        tween.ChangeStartValue(Vector3.one * 0.8f);
        tween.Play();
        return btn.transform as RectTransform;
    }

    /// <summary>
    /// The handle is kept so that OnClickHint can cancel the delayed pulse.
    /// </summary>
    Coroutine hintCoroutine;
    /// <summary>
    /// 播放音频
    /// </summary>
    /// <returns></returns>
    IEnumerator IEPlayAudio()
    {
        LoadingWidget.LoadStart();
        // The loading indicator stays up through this half-second pause and the download, and is
        // cleared in the callback even when the clip is null.
        yield return new WaitForSeconds(0.5f);
        //播放音频
        HttpManager.LoadWebAudio(GameRunData.CurrentQuestion.audioUrl, (clip) =>
        {
            LoadingWidget.LoadEnd();
            // A failed download plays nothing and shows no guide.
            if (clip == null) return;
            PlayMusic(clip);
            // Clearing the toggle after PlayMusic can run OnClickPause(false), which calls
            // PlayMusic again with the same clip.
            pauseToggle.isOn = false;
            string guid = "AwardGuid";
            // On the first run, the guide highlights the correct option and marks "AwardGuid"
            // complete once the player taps it.
            if (GameLogic.NeedGuide(guid))
            {
                var target = HintAnswer();
                Action callback = delegate ()
                {
                    GameLogic.SetGuideComplete(guid);
                };
                PanelSystem.Instance.OpenWindow<HollowWindow>(new object[] { target, callback });
            }
        }, AudioType.MPEG);

        //3.5秒后提示答案
        hintCoroutine = StartCoroutine(IEHintAnswer());

    }

    IEnumerator IEHintAnswer()
    {
        yield return new WaitForSeconds(3.5f);

        PlayHintEffect();
    }
}
