/*
 * Drives the main screen: it shows the balance, the upgrade button or tip, the lead character, the
 * stage image and a scrollable grid of sub-member slots, and routes clicks to play, upgrade,
 * withdraw and the pick windows. OnOpen redraws every part once, and while the view is enabled
 * GameRunData change events redraw only the part that changed. Slot image loading is queued
 * through CoroutineManager, and a local coroutine loops forever showing random speech bubbles over
 * recruited sub-members. The dialogue loop and RefreshTeamsCharacter share the two bubble
 * transforms, so a team refresh stops the loop, puts the bubbles back and starts a new loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MainView : PanelView
{
    /// <summary>
    /// Groups of member slots under teamPos, in sibling order; the slot math below treats group g
    /// as holding the 1-based members 3g+1 to 3g+3.
    /// </summary>
    List<Transform> teams = new List<Transform>();
    Button goGameBtn;
    Button upgradeBtn;
    Button withdrawBtn;
    RawImage stageImage;

    RectTransform characterPos;
    RectTransform teamPos;
    public Text upgradeTip;

    RectTransform teamScrollRect;

    Timer replyPowerTime;

    RectTransform leftDialogue;
    RectTransform rightDialogue;
    /// <summary>
    /// Handle to the running dialogue loop, kept so a team refresh can stop it before starting
    /// another.
    /// </summary>
    Coroutine dialogueCoroutine;

    private void Awake()
    {
        //初始化ui
        goGameBtn = this.Find<Button>("GoGameBtn");
        upgradeBtn = this.Find<Button>("UpgradeBtn");
        withdrawBtn = this.Find<Button>("WithdrawBtn");
        stageImage = this.Find<RawImage>("StageImage");
        upgradeTip = this.Find<Text>("UpgradeTip");
        leftDialogue = transform.Find("LeftDialogue") as RectTransform;
        rightDialogue = transform.Find("RightContent") as RectTransform;
        characterPos = transform.Find("CharacterPos") as RectTransform;
        teamScrollRect = transform.Find("TeamScrollRect") as RectTransform;
        // teamPos is the scroll content that holds the groups; its size is recomputed after groups
        // are shown or hidden.
        teamPos = teamScrollRect.Find("Teams") as RectTransform;
        // Groups are collected only once here, so later changes to the children of teamPos are not
        // seen.
        for (int i = 0; i < teamPos.childCount; i++)
        {
            teams.Add(teamPos.GetChild(i));
        }

        goGameBtn.onClick.AddListener(OnClickPlay);
        upgradeBtn.onClick.AddListener(OnClickUpgrade);
        withdrawBtn.onClick.AddListener(OnClickWithdraw);

        AddUIClickListener(stageImage, OnClickStage);
        AddUIClickListener(characterPos, OnClickSinger);
        // The whole scroll area acts as one button that opens the team pick window.
        teamScrollRect.GetComponent<Button>().onClick.AddListener(OnClickTeam);
    }


    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);

        // Every part is redrawn on open because the event handlers only react to changes made
        // while the view is enabled.
        RefreshBalance(GameRunData.moneyTotal);
        RefreshUpgradeView();
        RefreshCharacter();
        RefreshStage();
        RefreshTeamsCharacter();

        AudioManager.PlayBackground("background");
        ShareAd.ClearBanner();
        ShareAd.IfNeedShowBannerAd();
    }

    void OnEnable()
    {
        // Each subscription has a matching removal in OnDisable, so a hidden view is not redrawn
        // and no handler is added twice.
        GameRunData.MoneyTotalChange += RefreshBalance;
        GameRunData.SexChange += OnSingerSexChange;
        GameRunData.StageContentChange += RefreshStageView;
        GameRunData.awardRecordChange += RefreshUpgradeView;
    }

    void OnDisable()
    {
        // This stops the dialogue loop, but dialogueCoroutine still holds the old handle until the
        // next team refresh replaces it.
        StopAllCoroutines();
        AudioManager.StopBackgroudAudio();
        GameRunData.MoneyTotalChange -= RefreshBalance;
        GameRunData.SexChange -= OnSingerSexChange;
        GameRunData.StageContentChange -= RefreshStageView;
        GameRunData.awardRecordChange -= RefreshUpgradeView;
    }

    /// <summary>
    /// Maps the changed content type to the one part that needs redrawing; other type values are
    /// ignored.
    /// </summary>
    void RefreshStageView(int type, DrawData drawData)
    {
        if (type == (int)SceneStategeType.Character)
        {
            RefreshCharacter();
        }
        else if (type == (int)SceneStategeType.Team)
        {
            RefreshTeamsCharacter();
        }
        else if (type == (int)SceneStategeType.Stage)
        {
            RefreshStage();
        }
    }

    /// <summary>
    /// The argument is ignored and the label always reads GameRunData.moneyTotal, so a total of 3.5
    /// shows as "￥3.50".
    /// </summary>
    void RefreshBalance(float a = 0)
    {
        withdrawBtn.transform.Find("Text").GetComponent<Text>().text
            = "￥" + GameRunData.moneyTotal.ToString("0.00");
    }

    void OnSingerSexChange(int a = 0)
    {
        RefreshCharacter();
    }

    /// <summary>
    /// Shows the upgrade button with its label when GameLogic reports an upgrade is ready, and
    /// otherwise shows the tip text; after each call only one of the two is visible.
    /// </summary>
    void RefreshUpgradeView(int a = 0)
    {
        string tempValue = "";
        if (GameLogic.TryGetUpgradeString(out tempValue))
        {
            upgradeTip.gameObject.SetActive(false);
            upgradeBtn.gameObject.SetActive(true);
            upgradeBtn.transform.Find("Text").GetComponent<Text>().text = tempValue;

            // Peek leaves the record in place; it is removed only after the award request succeeds
            // in OnClickUpgrade.
            AwardRecordData topArd = GameRunData.awardRecords.Peek();
            if (GameLogic.NeedGuide(topArd.type))
            {
                //开启引导
                Action action = () =>
                {
                };
                // Opens the guide window pointed at the upgrade button.
                PanelSystem.Instance.OpenWindow<HollowWindow>(new object[] { upgradeBtn.transform, action });
            }
        }
        else
        {
            upgradeTip.gameObject.SetActive(true);
            upgradeBtn.gameObject.SetActive(false);
            upgradeTip.text = GameLogic.GetMinKetString();
        }
    }

    void RefreshCharacter()
    {
        if (GameRunData.currentMember == null)
        {
            return;
        }
        // This is the main slot (subMember false), so UpdateMember sets the title and loads the
        // gif for the current sex and level.
        UpdateMember(characterPos, GameRunData.currentMember.level, false, false, GameRunData.currentMember.name);
    }

    void RefreshTeamsCharacter()
    {
        if (GameRunData.currentSubMember == null)
        {
            return;
        }

        // A bubble left by a stopped dialogue goes back under the view, hidden.
        leftDialogue.SetParent(transform);
        rightDialogue.SetParent(transform);
        leftDialogue.gameObject.SetActive(false);
        rightDialogue.gameObject.SetActive(false);

        foreach (var team in teams)
        {
            int groupIndex = team.GetSiblingIndex();
            // Group g is shown if it is one of the first two, or if the level is at least 3g+1,
            // its first member. With level 4, groups 0 and 1 show, and group 2 (members 7 to 9)
            // stays hidden until level 7.
            if (groupIndex + 1 <= 2
                || (groupIndex + 1) * 3 - GameRunData.currentSubMember.level <= 2)
            {
                team.gameObject.SetActive(true);
                for (int i = 0; i < team.childCount; i++)
                {
                    // 1-based member number: slot i of group 2 is member 7+i, and it counts as
                    // recruited when that number is at most the sub-member level.
                    int index = groupIndex * 3 + i + 1;
                    UpdateMember(team.GetChild(i), index, true, index <= GameRunData.currentSubMember.level);
                }
            }
            else
            {
                team.gameObject.SetActive(false);
            }
        }

        // Resizes the scroll content to the bounds of its children after the groups are toggled,
        // so the scroll range follows the grid.
        var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(teamPos);
        teamPos.sizeDelta = bounds.extents * 2;

        // Only one dialogue loop may run, since every loop uses the same two bubble objects.
        if (dialogueCoroutine != null)
        {
            StopCoroutine(dialogueCoroutine);
            dialogueCoroutine = null;
        }
        dialogueCoroutine = StartCoroutine(RandomPlayDialogue());
    }

    /// <summary>
    /// Needs a current member and a stage level of at least 1; level 3 loads the StageUrl base
    /// followed by "3.png".
    /// </summary>
    void RefreshStage()
    {
        if (GameRunData.currentMember == null
            || GameRunData.currentStage.level < 1)
        {
            return;
        }

        HttpManager.LoadWebImage($"{NetConfig.GetApiUrl("StageUrl")}{GameRunData.currentStage.level}.png",
            stageImage);
    }

    void OnClickPlay()
    {
        Debug.Log("OnClickPlay");

        // With plays left the game starts; with none, the settle page opens in its Factory mode.
        if (GameRunData.frequency > 0)
        {
            GameLogic.PlayGame(true);
        }
        else
        {
            PanelSystem.Instance.OpenPage<GameSettleView>(new object[] { (int)SettleType.Factory });
        }
    }

    void OnClickUpgrade()
    {
        Debug.Log("OnClickUpgrade");

        // The loading widget stays up until the award request answers and is ended on both success
        // and failure.
        LoadingWidget.LoadStart();
        AwardRecordData topArd = GameRunData.awardRecords.Peek();
        GameLogic.RequsetAward(topArd, (succeed) =>
        {
            LoadingWidget.LoadEnd();
            if (!succeed)
            {
                return;
            }
            // The record is dequeued before RefreshUpgradeView, so the button shows the next
            // pending record, or the tip if none is ready.
            GameRunData.awardRecords.Dequeue();
            RefreshUpgradeView();

            // Picks the screen area that matches the record type for the guide highlight; an
            // unknown type leaves it null.
            RectTransform rectTransform = null;
            if (topArd.type == "member_level")
            {
                rectTransform = characterPos;
            }
            else if (topArd.type == "build_level")
            {
                rectTransform = stageImage.transform as RectTransform;
            }
            else if (topArd.type == "member_sub_level")
            {
                rectTransform = teamScrollRect;
            }

            if (GameLogic.NeedGuide(topArd.type))
            {
                //开启引导
                Action action = () =>
                {
                    // Marks this record type's guide as done when the guide window runs the
                    // action.
                    GameLogic.SetGuideComplete(topArd.type);
                };
                PanelSystem.Instance.OpenWindow<HollowWindow>(new object[] { rectTransform, action });
            }
            // Opened after the guide window, and given the record that was just consumed.
            PanelSystem.Instance.OpenWindow<AwardWindow>(topArd);
        });
    }

    void OnClickWithdraw()
    {
        PanelSystem.Instance.OpenWindow<BalanceWindow>();
    }

    void OnClickStage()
    {
        //舞台
        GameLogic.OpenGetatableWindow(2);
    }

    void OnClickSinger()
    {
        //角色
        GameLogic.OpenGetatableWindow(0);
    }

    void OnClickTeam()
    {
        //角色
        GameLogic.OpenGetatableWindow(1);
    }

    /// <summary>
    /// Queues the slot update as work on CoroutineManager instead of running it at once; the
    /// parameter named transform is the slot, not this view.
    /// </summary>
    void UpdateMember(Transform transform, int level, bool subMember = false, bool recruited = false, string titleStr = "")
    {
        CoroutineManager.Instance.EnqueueWork(Logic());

        IEnumerator Logic()
        {
            var title = transform.Find("Title/Text");
            var gifImage = transform.Find("Character").GetComponent<UniGifImage>();
            var characterOutline = transform.Find("CharacterOutline").GetComponent<RawImage>();

            // Sub-member slots show an animated gif once recruited and a static outline image
            // before that; the main slot shows its title and gif.
            if (subMember)
            {
                if (recruited)
                {
                    string url = GameLogic.GetSubMemberGifUrl(level);
                    // The same url means this gif is already set, so nothing is reloaded.
                    if (gifImage.url == url)
                    {
                        yield break;
                    }

                    gifImage.gameObject.SetActive(true);
                    gifImage.SetGifFromUrl(url, true,
                        (succeed) =>
                        {
                            // The tint is reset and the outline hidden only when the gif loads, so
                            // a failed load keeps the outline in view.
                            if (succeed)
                            {
                                gifImage.rawImage.color = Color.white;
                                characterOutline.gameObject.SetActive(false);
                            }
                        });
                }
                else
                {
                    // An active outline means the image was already loaded for this slot, so the
                    // request is skipped.
                    if (characterOutline.gameObject.activeSelf)
                    {
                        yield break;
                    }

                    HttpManager.LoadWebImage($"{NetConfig.GetApiUrl("SubMemberDtUrl")}{level}.png",
                        (texture) =>
                        {
                            // A failed load leaves the outline hidden.
                            if (texture == null)
                            {
                                return;
                            }

                            characterOutline.texture = texture;
                            characterOutline.gameObject.SetActive(true);
                        });
                    // The gif is hidden right away while the outline loads.
                    gifImage.gameObject.SetActive(false);
                }
            }
            else
            {
                title.GetComponent<Text>().text = titleStr;
                string url = GameLogic.GetMemberGifUrl(GameRunData.currentSex, level);
                if (gifImage.url == url)
                {
                    yield break;
                }
                gifImage.SetGifFromUrl(url);
                gifImage.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Endless loop that waits four seconds, then every five seconds pops a random line over a
    /// random recruited sub-member; it ends at once when none is recruited.
    /// </summary>
    IEnumerator RandomPlayDialogue()
    {
        if (GameRunData.currentSubMember.level < 1)
        {
            yield break;
        }
        yield return new WaitForSeconds(4);

        while (true)
        {
            //随机成员
            int index = UnityEngine.Random.Range(0, GameRunData.currentSubMember.level);
            // Random.Range with int arguments excludes its maximum, so index runs from 0 to
            // level-1; with level 5, index 4 maps to group 1, child 1, which is member 5.
            RectTransform member = teams[index / 3].GetChild(index % 3) as RectTransform;

            //随机对话框位置
            var pos = RectTransformUtility.WorldToScreenPoint(PanelRoot.GetUICamera(), member.position);
            // Turns the member's world position into the view's local space through the UI camera,
            // so the bubble can be placed in the view's own coordinates.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,
                pos, PanelRoot.GetUICamera(), out pos);

            // Members to the right of the view's pivot get the right bubble, all others the left
            // one.
            bool isRight = pos.x > 0;
            RectTransform dialogue = isRight ? rightDialogue : leftDialogue;
            // Lifts the bubble by half the member's height, less the bubble's own height.
            pos.y += member.rect.height / 2 - dialogue.rect.height;

            dialogue.anchoredPosition = pos;
            dialogue.gameObject.SetActive(true);

            //随机内容
            var texts = GameRunData.personDiscourses[index + 1];
            dialogue.transform.Find("Content/Text").GetComponent<Text>().text = texts[UnityEngine.Random.Range(0, texts.Count)];

            //execute
            dialogue.SetParent(teamPos);
            // Kills any tween still running on the bubble before it scales up from zero.
            dialogue.DOKill();
            dialogue.localScale = Vector3.zero;
            dialogue.DOScale(Vector3.one, 0.2f);
            // The bubble stays up for 3 s, shrinks over 0.2 s, and after 2 more seconds it is
            // hidden and the next member is picked.
            yield return new WaitForSeconds(3);
            dialogue.DOScale(Vector3.zero, 0.2f);
            yield return new WaitForSeconds(2);
            dialogue.SetParent(transform);
            dialogue.gameObject.SetActive(false);
        }
    }

}
