/*
 * Drives the game's startup flow and wraps its server requests. EnterLogic opens the main page,
 * logs in, loads config once and calls EnterMain. EnterMain requests draw data, may offer the
 * registration red bag and then starts play. Each request method fills a WWWForm, posts it through
 * HttpManager.PostRequestByApi under an API name and treats a null response as failure. It then
 * writes the parsed fields into GameRunData and reports to an optional callback. The other helpers
 * read GameRunData queues and counters to build UI text or advance state, and keep guide
 * completion flags in PlayerPrefs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public static class GameLogic {
    public static bool isInitConfig = false;

    public static void EnterLogic() {
        PanelSystem.Instance.OpenPage<MainView>("MainView", null);
        LoadingWidget.LoadStart();
        // The login result is ignored, and config is requested whatever it reports; LoadEnd is
        // called right after EnterMain returns, not from its draw callback.
        HttpManager.Login(succeed => {
            RequsetConfig(delegate {
                EnterMain();
                LoadingWidget.LoadEnd();
            });
        });
    }

    public static void EnterMain() {
        // The draw result is also ignored; without the registration red bag flag this flow ends
        // here and PlayGame is not called.
        RequestDraw((complted) => {
            if(GameRunData.registerRedbag) {
                var registerData = new RedBagData();
                registerData.redBagType = 4;
                registerData.redbags = 11;
                registerData.videoRedBag = false;
                GameRunData.RedBagData = registerData;
                Action<bool> callback = recived => {
                    // PlayGame follows whatever the window reports; when it reports false, the
                    // request is sent with redbags changed from 11 to 10 and with no callback.
                    if(!recived) {
                        registerData.redbags = 10;
                        RequsetReceiveRedBag(registerData, null);
                    }
                    PlayGame();
                };
                PanelSystem.Instance.OpenWindow<RedBoxView>(callback);
            }
        });

    }

    public static void RequsetConfig(Action completed = null) {
        // The flag is set before the request is sent, so a second call made while the first is in
        // flight invokes its callback at once, even though no config is stored yet.
        if(isInitConfig) {
            completed?.Invoke();
            return;
        }

        isInitConfig = true;
        HttpManager.PostRequestByApi("Statusconfig", null, (Dictionary<string, object> json) =>{
            if (json != null) {
                GameRunData.SetConfig(json);
            } else {
                // Clearing the flag on a null response lets the next call retry; the callback
                // still runs, so callers cannot assume that config was loaded.
                isInitConfig = false;
            }
            completed?.Invoke();
        });
    }

    public static void RequestDraw(Action<bool> completed = null) {
        var form = new WWWForm();
        form.AddField("phone_model", SystemInfo.deviceName);



        HttpManager.PostRequestByApi("Draw", form, (Dictionary<string, object> json) => {
            if (json != null) {
                GameRunData.SetDraw(json);
            }
            completed?.Invoke(json != null);
        });
    }

    public static void RequestQuestion(int type, int cache=1, Action<bool> complete = null) {
        var form = new WWWForm();
        form.AddField("type", type);
        form.AddField("jf", cache);

        HttpManager.PostRequestByApi("Idiomsinfo", form, (Dictionary<string, object> json) =>{
            if (json == null) {
                complete?.Invoke(false);
                return;
            }


            // The level is parsed only for logging; a missing or non-numeric gate_number throws
            // here, before SetQuestionData, and the callback is not called.
            var level = int.Parse(json["gate_number"].ToString());
            Debug.Log($"level: {level}");

            GameRunData.SetQuestionData(json);

            complete?.Invoke(true);
        });
    }

    public static void RequsetFrequency() {
        var form = new WWWForm();
        HttpManager.PostRequestByApi("Frequencytime", form, (Dictionary<string, object> json) => {
            Debug.Log(json);
            if(json != null) {
                GameRunData.SetFrequency(json);
            }
        });
    }



    public static void RequsetAnswer(int questionId, int awserId, int number, bool succeed, Action<bool> completed) {
        var form = new WWWForm();
        form.AddField("id", questionId);
        form.AddField("aswer_id", awserId);
        form.AddField("number", number);

        Debug.Log($"{questionId}, {awserId}， {number}");

        HttpManager.PostRequestByApi("Answer", form, (Dictionary<string, object> json) => {
            // Any exception while the response is applied is logged and reported as false,
            // including one caused by a null response or an unparsable gate_number.
            try {
                GameRunData.SetFrequency(json);
                var level = int.Parse(json["gate_number"].ToString());
                // Frequency is always updated, but level, money, red box, award records and target
                // data change only for a correct answer.
                if (succeed) {
                    GameRunData.SetLevel(json);
                    GameRunData.SetMoneyTotal(json);
                    GameRunData.SetRadBox(json);
                    GameRunData.SetAwardRecord(json);
                    GameRunData.SetTargetTip(json);
                    GameRunData.SetTargetData(json);
                }
                completed?.Invoke(true);
            } catch (Exception e) {
                Debug.Log(e);
                completed?.Invoke(false);
            }
        });
    }

    public static void RequsetAward(AwardRecordData data, Action<bool> completed) {
        WWWForm form = new WWWForm();
        form.AddField("n", 1);
        form.AddField("id", data.id);
        HttpManager.PostRequestByApi("Award", form, (Dictionary<string, object> json) => {
            if(json == null) {
                completed?.Invoke(false);
                return;
            }
            var award = new DrawData();
            award.id = data.id;
            award.level = data.level;
            award.name = data.name;
            // An unrecognised type still reports true without changing any current slot.
            switch(data.type) {
                case "member_level":
                    GameRunData.currentMember = award;
                    break;
                case "build_level":
                    GameRunData.currentStage = award;
                    break;
                case "member_sub_level":
                    GameRunData.currentSubMember = award;
                    break;
            }
            completed?.Invoke(true);
        });
    }

    public static void RequsetChangeSex(int sex, Action<bool> completed) {
        WWWForm form = new WWWForm();
        form.AddField("n", 1);
        form.AddField("id", sex);
        // Uses the same Award API as the award and red bag requests; sex goes in the id field and
        // is stored locally only after a non-null reply.
        HttpManager.PostRequestByApi("Award", form, (Dictionary<string, object> json) => {
            if(json == null) {
                completed?.Invoke(false);
                return;
            }
            GameRunData.currentSex = sex;
            completed?.Invoke(true);
        });
    }

    public static void RequsetReceiveRedBag(RedBagData data, Action<Dictionary<string, object>> completed) {
        WWWForm form = new WWWForm();
        form.AddField("n", data.redBagType);
        form.AddField("id", data.redbags.ToString());

        HttpManager.PostRequestByApi("Award", form, (Dictionary<string, object> json) => {
            if(json == null) {
                completed?.Invoke(null);
                return;
            }
            GameRunData.SetMoneyTotal(json);
            // award_money and money_total must be present in the reply, because the indexer throws
            // otherwise, after SetMoneyTotal has already run.
            ShareAd.TrackCustomKVEvent("ReceiveRedBag", new Dictionary<string, string> {
                { "id", data.redbags.ToString()},
                { "award_money", json["award_money"].ToString()},
                { "money_total", json["money_total"].ToString()},
            });
            completed?.Invoke(json);
        });
    }

    public static void RequsetHint() {
        WWWForm form = new WWWForm();
        form.AddField("n", 23);
        HttpManager.PostRequestByApi("Share", form, (Dictionary<string, object> json) => {
            // A failed request is dropped silently, since there is no callback.
            if(json == null) {
                return;
            }
            GameRunData.SetHintNumber(json);
        });
    }

    public static void RequsetGetFrequency(Action<int> completed) {
        WWWForm form = new WWWForm();
        form.AddField("n", 6);
        HttpManager.PostRequestByApi("Share", form, (Dictionary<string, object> json) => {
            if(json == null) {
                // 0 stands for a failed request, so callers cannot tell it apart from a reply that
                // grants nothing.
                completed?.Invoke(0);
                return;
            }

            GameRunData.SetFrequency(json);
            var gotFrequency = int.Parse(json["jl_frequency"].ToString());

            completed?.Invoke(gotFrequency);
        });
    }

    public static void RequsetWithdraw(float withdrawMoney, Action<bool> completed) {
        WWWForm form = new WWWForm();
        form.AddField("total", withdrawMoney.ToString());
        HttpManager.PostRequestByApi("Withdraw", form, (Dictionary<string, object> json) => {
            if(json == null) {
                completed?.Invoke(false);
                return;
            }
            // float.Parse runs before SetMoneyTotal, so a missing or non-numeric money_total
            // throws and the callback never runs.
            var moneyTotal = float.Parse(json["money_total"].ToString());
            GameRunData.SetMoneyTotal(json);
            completed?.Invoke(true);
        });
    }
    
    public static void PlayGame(bool needRefreshQuestion = false) {
        //如果没有题目或者有刷新题目需要,则申请题目数据
        if (!HasQuestions() || needRefreshQuestion) {
            LoadingWidget.LoadStart();
            RequestQuestion(1, 1, succeed => {
                LoadingWidget.LoadEnd();
                // When the request fails but questions are still queued, the game view opens with
                // the existing ones.
                if (!succeed && !HasQuestions()) return;
                PanelSystem.Instance.OpenPage<GameView>();
            });

            return;
        }

        PanelSystem.Instance.OpenPage<GameView>();
    }

    public static void OpenGetatableWindow(int type) {
        Action action = () => {
            switch(type) {
                case 0:
                    PanelSystem.Instance.OpenWindow<SingerWindow>();
                    break;
                case 1:
                    PanelSystem.Instance.OpenWindow<SubMemberWindow>();
                    break;
                case 2:
                    PanelSystem.Instance.OpenWindow<StageWindow>();
                    break;
            }
        };

        if(!isInitConfig) {
            // RequsetConfig calls back even on failure, so the window opens whether or not config
            // loaded; a type other than 0, 1 or 2 opens nothing.
            RequsetConfig(action);

        } else {
            action();
        }
    }

    public static bool HasQuestions() {
        return GameRunData.questionDatas.Count != 0;
	}
	
	public static bool MoveNextQuestion() {
        if (GameRunData.questionDatas.Count == 0) {
            return false;
        }
        // Drops the front question; the method returns false only when the queue was already
        // empty.
        GameRunData.questionDatas.Dequeue();                
        return true;
	}

	public static string GetMinKetString() {
		string keyString = "";
		var targetTip = GameRunData.TargetTip;
		if (targetTip == null)
			return "";

		// Chooses the nearer goal: nextredbagn 5 and nextstep 2 formats 2 with minKey appended,
		// while nextredbagn 3 and nextstep 3 formats 3 with the red bag text.
		if (targetTip.nextredbagn > targetTip.nextstep) {
			string minKey = targetTip.minKey;
			keyString = "还差{0}关" + minKey;
			keyString = string.Format(keyString, targetTip.nextstep);
		}
        else {
			keyString = string.Format("还差{0}关获得红包奖励", targetTip.nextredbagn);
		}
		return keyString;
	}

	public static bool TryGetUpgradeString(out string tip) {
		tip = "";
		if (GameRunData.awardRecords.Count == 0)
			return false;

		// Peek leaves the record queued; any type other than the first two falls through to the
		// last tip.
		string type = GameRunData.awardRecords.Peek().type;
        if(type == "member_level") {
            tip = "升级角色";

        } else if(type == "build_level") {
            tip = "升级舞台";

        } else {
            tip = "招募团队";
        }
        return true;
	}

	public static bool MoveNextAwardRecord() {
		if (GameRunData.awardRecords.Count == 0)
			return false;

		GameRunData.awardRecords.Dequeue();
		return true;
	}

	public static void TryUpdateNoteView(Transform transform) {
		Text numberText = transform.Find("Number").GetComponent<Text>();
        Text timerText = transform.Find("Timer").GetComponent<Text>();

		numberText.text = "×" + GameRunData.frequency;

		// At or above the maximum, the timer text is replaced by a fixed label and no countdown is
		// computed.
		if(GameRunData.frequency >= GameRunData.maxFrequency) {
			timerText.text = "已满";
			return;
        }

        // The timer is cut to whole thousands by integer division, reduced by replyPowerTime and
        // scaled back as milliseconds: timer 125400 and replyPowerTime 100 give 25000 ms, shown as
        // 00:00:25.
        int timeNumber = ((int)HttpManager.timer / 1000 - GameRunData.replyPowerTime) * 1000;
        TimeSpan time = new TimeSpan(0, 0, 0, 0, timeNumber);
        timerText.text = time.ToString();
	}

    public static bool CheckFrequencyOver() {
        return GameRunData.frequency >= GameRunData.maxFrequency;
    }

    public static bool NeedGuide(string type) {
        // A key that was never set reads as 0, so each guide type is needed until SetGuideComplete
        // writes 1 for it.
        return PlayerPrefs.GetInt(type, 0) == 0;
    }

    public static void SetGuideComplete(string guideType) {
        PlayerPrefs.SetInt(guideType, 1);
    }

    public static string GetMemberGifUrl(int sex, int level) {
        // sex and level are inserted as raw path segments with no escaping.
        return $"http://assets.example/upload/cgxyx/{sex}/{level}.gif";
    }

    public static string GetSubMemberGifUrl(int level) {
        return $"http://assets.example/upload/cgxyx/td/{level}.gif";
    }
}
