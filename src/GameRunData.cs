/*
 * Holds the game's session state as static fields and fills it from parsed server dictionaries.
 * SetConfig loads the level tables and tuning values. SetDraw takes a full player snapshot and
 * passes it on to the smaller Set methods, which are public and can also be called directly.
 * Several player values sit behind properties that raise a change event only when the stored value
 * differs, so listeners hear only about real changes. SetFrequency also owns a single countdown
 * timer for regaining frequency, and it replaces that timer each time its checks pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public static class GameRunData
{
    /// <summary>
    /// Overwritten by SetConfig from the weixin_id config entry.
    /// </summary>
    public static string weixin_id = "";
    /// <summary>
    /// Set by SetDraw: true when register_redbag is 0, false for any other number.
    /// </summary>
    public static bool registerRedbag = false;

    /// <summary>
    /// Starts at 2 until SetSex stores sex_rw; read and written through currentSex.
    /// </summary>
    private static int _currentSex = 2;
    private static float _moneyTotal = 0;
    /// <summary>
    /// Default threshold; SetConfig replaces it with money_draw.
    /// </summary>
    public static float minimumWithdrawal = 50;
    private static int _hintNumber = 0;
    private static int _frequency = 0;
    /// <summary>
    /// Cap on frequency: SetFrequency starts no countdown once frequency reaches it. SetConfig
    /// replaces the default 3 with reply_power_max.
    /// </summary>
    public static int maxFrequency = 3;
    /// <summary>
    /// Timestamp of the last server-side frequency change, which SetFrequency compares in whole
    /// seconds; 0 means no countdown is started.
    /// </summary>
    public static int replyPowerTime = 0;
    public static int replyPhysicalPower = 15;//回复体力的单位需要的分钟数
    
    /// <summary>
    /// At most one countdown lives here, because SetFrequency deletes the previous timer before it
    /// may create a new one.
    /// </summary>
    private static Timer replyPowerTimer = null; //回复体力计时的计时器

    private static DrawData _currentStage;
    private static DrawData _currentMember;
    private static DrawData _currentSubMember;
    
    public static List<DrawData> SubMembers = new List<DrawData>();


    /// <summary>
    /// Filled by SetTargetData only when the matching key holds an object; otherwise the earlier
    /// value stays.
    /// </summary>
    public static TargetData NextMenber = null;
    public static TargetData NextSubMenber = null;
    public static TargetData NextStage = null;

    /// <summary>
    /// Level tables from SetConfig, each cleared and rebuilt in full on every load.
    /// </summary>
    public static List<GetatableData> stageDatas = new List<GetatableData>();
    public static List<GetatableData> memberDatas = new List<GetatableData>();
    public static List<GetatableData> subMemberDatas = new List<GetatableData>();
    /// <summary>
    /// Keyed by the integer form of each person_discourse key; entries are only added here and
    /// never cleared in this class.
    /// </summary>
    public static Dictionary<int,List<string>> personDiscourses = new Dictionary<int,List<string>>();
    
    
    
    #region
    public static event Action<int> SexChange;
    public static event Action<float> MoneyTotalChange;
    public static event Action<int> frequencyChange;
    /// <summary>
    /// Receives the remaining milliseconds with false on each tick, and -1 with true when the
    /// countdown ends.
    /// </summary>
    public static event Action<int,bool> frequencyCountDown;
    public static event Action<int> hintNumberChange;
    /// <summary>
    /// The int is a SceneStategeType value cast to int (Stage, Character or Team), matching which
    /// of the three DrawData properties changed.
    /// </summary>
    public static event Action<int,DrawData> StageContentChange;
    #endregion

    public static AudioClip currentAudioClip = null;
    public static int CurrentLevel = 0;
    
    public static Queue<QuestionData> questionDatas = new Queue<QuestionData>();
    /// <summary>
    /// Peek returns the head question without removing it and throws InvalidOperationException when
    /// the queue is empty.
    /// </summary>
    public static QuestionData CurrentQuestion { get => questionDatas.Peek();}
    
    public static TargetTipData TargetTip = null;
    public static RedBagData RedBagData = null;
    public static Queue<AwardRecordData> awardRecords = new Queue<AwardRecordData>();
    public static event Action<int> awardRecordChange;

    /// <summary>
    /// Setter pattern shared by the properties below: store the value first, then raise the event
    /// only if it differs from the old one, so setting the same value twice notifies once.
    /// </summary>
    public static float moneyTotal
    {
        get=>_moneyTotal;
        set
        {
            var oldValue = _moneyTotal;
            _moneyTotal = value;
            if (oldValue != value)
            {
                MoneyTotalChange?.Invoke(value);
            }
        }
    }
    
    public static int frequency
    {
        get=>_frequency;
        set
        {
            var oldValue = _frequency;
            _frequency = value;
            if (oldValue != value)
            {
                frequencyChange?.Invoke(value);
            }
        }
    }

    public static int hintNumber
    {
        get=>_hintNumber;
        set
        {
            var oldValue = _hintNumber;
            _hintNumber = value;
            if (oldValue != value)
            {
                hintNumberChange?.Invoke(value);
            }
        }
    }

    public static int currentSex
    {
        get=>_currentSex;
        set
        {
            var oldValue = _currentSex;
            _currentSex = value;
            if (oldValue != value)
            {
                SexChange?.Invoke(value);
            }
        }
    }
    
    /// <summary>
    /// DrawData is a class, so != compares references: assigning a new DrawData with identical id,
    /// level and name still raises StageContentChange.
    /// </summary>
    public static DrawData currentStage
    {
        get => _currentStage;
        set
        {
            var oldValue = _currentStage;
            _currentStage = value;
            if (oldValue!=value)
            {
                StageContentChange?.Invoke((int)SceneStategeType.Stage,value);
            }
        }
    }
    
    public static DrawData currentMember
    {
        get => _currentMember;
        set
        {
            var oldValue = _currentMember;
            _currentMember = value;
            if (oldValue!=value)
            {
                StageContentChange?.Invoke((int)SceneStategeType.Character,value);
            }
        }
    }
    
    public static DrawData currentSubMember
    {
        get => _currentSubMember;
        set
        {
            var oldValue = _currentSubMember;
            _currentSubMember = value;
            if (oldValue!=value)
            {
                StageContentChange?.Invoke((int)SceneStategeType.Team,value);
            }
        }
    }
    
    /// <summary>
    /// Every config entry is an object whose value field is itself a JSON string, so each one is
    /// deserialized a second time. A missing key throws KeyNotFoundException, and a value that
    /// isn't a JSON array reaches the SetAll methods as null.
    /// </summary>
    public static void SetConfig(Dictionary<string,object> json)
    {
        SetAllStages(MiniJSON.Json.Deserialize(((Dictionary<string, object>)json["build_level"])["value"].ToString()) as List<object>);
        SetAllMembers(MiniJSON.Json.Deserialize(((Dictionary<string, object>)json["member_level"])["value"].ToString()) as List<object>);
        SetAllSubMembers(MiniJSON.Json.Deserialize(((Dictionary<string, object>)json["member_sub_level"])["value"].ToString()) as List<object>);
        
        // Minutes per regained point; SetFrequency multiplies it by 60000 to get the countdown
        // length in milliseconds.
        replyPhysicalPower = int.Parse(((Dictionary<string, object>)json["reply_physical_power"])["value"].ToString());
        maxFrequency = int.Parse(((Dictionary<string, object>)json["reply_power_max"])["value"].ToString());
        minimumWithdrawal = float.Parse(((Dictionary<string, object>)json["money_draw"])["value"].ToString());

        weixin_id = ((Dictionary<string, object>)json["weixin_id"])["value"].ToString();
        
        // Each discourse key is a numeric string and each value a list whose items are stored
        // through ToString.
        foreach (var val in (Dictionary<string,object>)MiniJSON.Json.Deserialize(((Dictionary<string, object>)json["person_discourse"])["value"].ToString()))
        {
            var temlList = val.Value as List<object>;
            List<string> list = new List<string>(temlList.Count);
            
            foreach (var str in temlList)
            {
                list.Add(str.ToString());
            }
            // Add throws ArgumentException if the same number is already present, including one
            // left from an earlier SetConfig call.
            personDiscourses.Add(int.Parse(val.Key.ToString()), list);
        }
        
    }
    
    public static void SetMoneyTotal(Dictionary<string,object> data)
    {
        moneyTotal = float.Parse(data["money_total"].ToString());
    }

    public static void SetLevel(Dictionary<string, object> data)
    {
        CurrentLevel = int.Parse(data["gate_number"].ToString());
    }

    /// <summary>
    /// Stores frequency and replyPowerTime, then decides how to reach the next point. It does
    /// nothing when frequency is full or replyPowerTime is 0, sends an immediate server request
    /// when the wait has already passed, and otherwise starts a timer for the remaining time.
    /// </summary>
    public static void SetFrequency(Dictionary<string,object> data)
    {
        // Handles keys that are present with a null value; a missing key still throws
        // KeyNotFoundException from the indexer, before any state changes.
        if(data["frequency"] == null || data["reply_power_time"] == null) return;
        
        frequency = int.Parse(data["frequency"].ToString());
        replyPowerTime = int.Parse(data["reply_power_time"].ToString());
        
        

        // Any earlier countdown is dropped first, so the returns below leave no timer running.
        if (replyPowerTimer != null)
        {
            MonoBehaviourSingleton<TimeMgr>.Instance.DeleTimer(replyPowerTimer);
            replyPowerTimer = null;
        }

        //体力满了就不用计时回复了
        if (frequency >= maxFrequency) return;

        if (replyPowerTime == 0) return;
            
        //开始计时回复
        var diff = (int)(HttpManager.timer / 1000 - replyPowerTime)*1000;
        // diff is the current time in seconds minus replyPowerTime, scaled to milliseconds, and
        // duration is the full wait for one point. Example: replyPhysicalPower 15 gives 900000 ms,
        // and a change 300 s ago gives a diff of 300000.
        var duration = replyPhysicalPower * 60 * 1000; //计时间隔（体力回复时间）
        if (diff>=duration)
        {
            //如果服务器上次次体力变化离现在已经超过了恢复时间，说明下一个体力已经回复，就直接请求体力
            GameLogic.RequsetFrequency();
            return;
        }
        
        // Remaining wait before the next point: with the numbers above, 900000 - 300000 = 600000
        // ms, ticking every 1000 ms.
        var startTimer = duration - diff; //计时器开始的时长
        // The tick callback reads replyPowerTimer, which is assigned by this statement, and Start
        // is called only after that assignment.
        replyPowerTimer = MonoBehaviourSingleton<TimeMgr>.Instance.StartTimer(startTimer, 1000, null, num =>
        {
            //需要回复的剩余时间
            var timeOut = replyPowerTimer.Duration - num * replyPowerTimer.TriggerTime;
            // Remaining ms is Duration minus completed ticks times TriggerTime, clamped at 0 so
            // listeners never receive a negative value.
            timeOut = Math.Max(0, timeOut);
            frequencyCountDown?.Invoke(timeOut,false);
        } , () =>
        {
            frequencyCountDown?.Invoke(-1, true);
            GameLogic.RequsetFrequency();
        }, null, null);
        
        
        replyPowerTimer.Start();
    }
    
    
    /// <summary>
    /// Applies a full player snapshot. The three DrawData properties always receive new objects, so
    /// each raises StageContentChange on every call. The Set calls after the loop update the rest
    /// of the state, and a missing key throws before the later calls run.
    /// </summary>
    public static void SetDraw(Dictionary<string,object> data)
    {
        registerRedbag = int.Parse(data["register_redbag"].ToString())==0;
        
        currentMember = new DrawData() { id = 0, level = int.Parse(data["memberLevel"].ToString()), name = data["memberLevelname"].ToString() };
        currentStage = new DrawData() { id = 0, level = int.Parse(data["buildLevel"].ToString()), name = data["buildLevelname"].ToString() };
        currentSubMember = new DrawData() { id = 0, level = int.Parse(data["memberSubLevel"].ToString()), name = data["memberSubLevelname"].ToString()};

        foreach (Dictionary<string, object> record in (List<object>)data["awardRecordDraw"])
        {
            GetDrawData(record);
            _ = record["award_type"];
        }
        
        
        SetFrequency(data);
        SetMoneyTotal(data);//红包余额
        SetTargetTip(data);//目标提示
        SetAwardRecord(data);//领取记录
        SetTargetData(data);//下一级多少体力可以领取
        SetHintNumber(data);//提示次数
        SetSex(data);
        SetLevel(data);
    }

    /// <summary>
    /// Each next-level entry is optional and is replaced only when it holds a JSON object; any
    /// other value, or an absent key, keeps the previous target. Parse errors are logged and
    /// swallowed, so targets assigned before the error keep their new values.
    /// </summary>
    public static void SetTargetData(Dictionary<string,object> data)
    {
        try
        {
            if (data.TryGetValue("memberNextLevel", out var memberNextLevel))
            {
                if (memberNextLevel.GetType() == typeof(Dictionary<string, object>))
                {
                    NextMenber = GetTargetData((Dictionary<string, object>)memberNextLevel);
                }
            }

            if (data.TryGetValue("memberSubNextLevel", out var memberSubNextLevel))
            {
                if (memberSubNextLevel.GetType() == typeof(Dictionary<string, object>))
                {
                    NextSubMenber = GetTargetData((Dictionary<string, object>)memberSubNextLevel);
                }
            }

            if (data.TryGetValue("buildNextLevel", out var buildNextLevel))
            {
                if (buildNextLevel.GetType() == typeof(Dictionary<string, object>))
                {
                    NextStage = GetTargetData((Dictionary<string, object>)buildNextLevel);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
       
    }

    /// <summary>
    /// Clears and rebuilds the table in server order; an element that isn't a dictionary throws
    /// InvalidCastException mid-loop and leaves the list partly filled.
    /// </summary>
    public static void SetAllStages(List<object> datas)
    {
        stageDatas.Clear();
        foreach (Dictionary<string,object> data in datas)
        {
            stageDatas.Add(GetStageData(data));
        }
    }
    
    /// <summary>
    /// Same clear-and-rebuild as SetAllStages, also parsed with GetStageData.
    /// </summary>
    public static void SetAllMembers(List<object> datas)
    {
        memberDatas.Clear();
        foreach (Dictionary<string,object> data in datas)
        {
            memberDatas.Add(GetStageData(data));
        }
    }
    
    
    public static void SetAllSubMembers(List<object> datas)
    {
        subMemberDatas.Clear();
        foreach (Dictionary<string,object> data in datas)
        {
            subMemberDatas.Add(GetStageData(data));
        }
    }
    
    
    /// <summary>
    /// award_name is cast, not converted, so a non-string value throws InvalidCastException, unlike
    /// the ToString calls the other parsers use.
    /// </summary>
    public static DrawData GetDrawData(Dictionary<string,object> record)
    {
        var id = int.Parse(record["id"].ToString());
        var level = int.Parse(record["award_level"].ToString());
        var name = (string)record["award_name"];

        return new DrawData() { id = id,name = name, level = level };
    }
    
    /// <summary>
    /// All four fields are required; a missing key or a non-numeric level, step or upgradeStep
    /// throws, and SetTargetData catches and logs that.
    /// </summary>
    public static TargetData GetTargetData(Dictionary<string,object> data)
    {
        var name = data["name"].ToString();
        var level = int.Parse(data["level"].ToString());
        var step = int.Parse(data["step"].ToString());
        var upgradeStep = int.Parse(data["upgradeStep"].ToString());

        return new TargetData() { level = level, name = name, step = step, upgradeStep = upgradeStep };
    }
    
    public static GetatableData GetStageData(Dictionary<string,object> data)
    {
        var name = data["name"].ToString();
        var level = int.Parse(data["level"].ToString());
        var step = int.Parse(data["step"].ToString());

        return new GetatableData() { level = level, name = name, step = step };
    }
    
    /// <summary>
    /// Replaces the queued questions with the server list in its order, then updates CurrentLevel
    /// from gate_number.
    /// </summary>
    public static void SetQuestionData(Dictionary<string,object> data)
    {
        while (questionDatas.Count!=0)
        {
            questionDatas.Dequeue();
        }

        foreach (var question in data["question"] as List<object>)
        {
            var info =  question as Dictionary<string,object>;
            QuestionData questionData = new QuestionData()
            {
                id = int.Parse(info["id"].ToString()),
                number = int.Parse(info["number"].ToString()),
                music_time = int.Parse(info["music_time"].ToString()),
                audioUrl = info["audio"].ToString(),
                picture = info["picture"].ToString(),
                singer = info["singer"].ToString(),
                title = info["title"].ToString()
            };

            // Options fill the fixed four-slot array in dictionary order. Fewer than four leaves
            // default slots with id 0 and a null title, and a fifth option throws
            // IndexOutOfRangeException.
            int index = 0;
            foreach (var item in info["option"] as Dictionary<string,object>)
            {
                var option = item.Value as Dictionary<string, object>;
                var _option = new QuestionData.Option()
                {
                    id = int.Parse(option["id"].ToString()),
                    title = option["title"].ToString()
                };
                questionData.options[index++] = _option;
            }
            questionDatas.Enqueue(questionData);
        }
        
        CurrentLevel = int.Parse(data["gate_number"].ToString());
    }
    
    
    public static void SetTargetTip(Dictionary<string,object> data)
    {
        TargetTip = new TargetTipData()
        {
            minKey = data["minKey"].ToString(),
            nextstep = int.Parse(data["nextstep"].ToString()),
            nextredbagn = int.Parse(data["nextredbagn"].ToString())
        };
    }
    
    /// <summary>
    /// Rebuilds the record queue and raises awardRecordChange with the new count, even when the
    /// count is 0 or unchanged.
    /// </summary>
    public static void SetAwardRecord(Dictionary<string,object> data)
    {
        awardRecords.Clear();
        var items =  data["awardRecord"] as List<object>;
        foreach (var item in items)
        {
            var recordData = item as Dictionary<string, object>;
            AwardRecordData awardRecordData = new AwardRecordData()
            { id = int.Parse(recordData["id"].ToString()), 
                level = int.Parse(recordData["award_level"].ToString()),
                money = float.Parse(recordData["award_money"].ToString()), 
                name = recordData["award_name"].ToString(),
                type = recordData["award_type"].ToString()
            };

            awardRecords.Enqueue(awardRecordData);
        }

        awardRecordChange?.Invoke(awardRecords.Count);
        
       
    }
    
    public static void SetSex(Dictionary<string,object> data)
    {
        currentSex = int.Parse(data["sex_rw"].ToString());
    }

    /// <summary>
    /// redBagType is always 2 here and videoRedBag keeps its default true; only the two amounts
    /// come from the data.
    /// </summary>
    public static void SetRadBox(Dictionary<string,object> data)
    {
        RedBagData = new RedBagData()
        {
            money = float.Parse( data["award_money"].ToString()),
            redbags = float.Parse( data["redbags"].ToString()),
            redBagType = 2
        };
    }
    
    public static void SetHintNumber(Dictionary<string,object> data)
    {
        hintNumber = int.Parse(data["free_tip_nums"].ToString());
    }
}


    
public class DrawData
{
    public int id = 0;
    public int level=0;
    public string name = "";
    
}

public class TargetData
{
    public int level = 0;
    public int step = 0;
    public int upgradeStep = 0;
    public string name = "";
}

public class TargetTipData
{
    public string minKey = "";
    public int nextstep = 0;
    public int nextredbagn = 0;
}


/// <summary>
/// level and step start at -1 until GetStageData fills them.
/// </summary>
public class GetatableData
{
    public string name;
    public int level = -1;
    public int step = -1;
    
}

public class QuestionData
{
    public int id;
    public int number;
    public int music_time;
    public string audioUrl = "";
    public string picture = "";
    public string singer = "";
    public string title = "";
    /// <summary>
    /// Fixed at four slots, which SetQuestionData fills by index.
    /// </summary>
    public Option[] options = new Option[4];
    public struct Option
    {
        public int id;
        public string title;
    }
}


public class AwardRecordData
{
    public int id;
    public int level=0;
    public float money = 0;
    public string name = "";
    public string type = "";
}

public class RedBagData
{
    public float money = 0;
    public float redbags = 0;
    public int redBagType = 2;
    public bool videoRedBag = true;
}
