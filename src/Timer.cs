// The game's own countdown timer, driven by TimeMgr in milliseconds.
using System;

/// <summary>
/// Counts down in milliseconds. Init resets the timer and Start runs it. Each Update adds elapsed
/// time, fires OnUpdate once per whole TriggerTime period and fires OnComplete once Duration is
/// reached. Kill stops the timer and can fire OnComplete.
/// </summary>
public enum ETimerStateType
{
    Ready,
    Start,
    Pause,
    Complete,
    Kill
}

public class Timer
{
    public int Duration { get; private set; }
    public int TriggerTime = -1;
    public Action OnStart;
    public Action<int> OnUpdate;
    public Action OnComplete;
    public Action OnPause;
    public Action OnContinue;
    public ETimerStateType State { get; private set; }

    private int _elapsed;
    private int _triggers;

    public void Init(int duration)
    {
        Duration = duration;
        _elapsed = 0;
        _triggers = 0;
        State = ETimerStateType.Ready;
    }

    public void Start()
    {
        State = ETimerStateType.Start;
        OnStart?.Invoke();
    }

    public void Update(int deltaMs)
    {
        if (State != ETimerStateType.Start)
        {
            return;
        }
        _elapsed += deltaMs;
        if (TriggerTime > 0)
        {
            // The elapsed time is clamped to Duration, so ticks stop at the end. With Duration
            // 1000 and TriggerTime 300, a single 2000 ms update fires OnUpdate with 1, 2 and 3.
            int passed = Math.Min(_elapsed, Duration) / TriggerTime;
            while (_triggers < passed)
            {
                OnUpdate?.Invoke(++_triggers);
            }
        }
        // Leaving the Start state makes later Update calls return early.
        if (_elapsed >= Duration)
        {
            State = ETimerStateType.Complete;
            OnComplete?.Invoke();
        }
    }

    public void Kill(bool complete)
    {
        State = ETimerStateType.Kill;
        if (complete)
        {
            OnComplete?.Invoke();
        }
    }
}
