using System;
using System.Collections.Generic;
using UnityEngine;

//定时管理类
public class TimeMgr : MonoBehaviourSingleton<TimeMgr>
{
	/// <summary>
	/// Timers to remove are collected here and deleted after the walk over m_list.
	/// </summary>
	List<Timer> m_list = new List<Timer>();
	List<Timer> m_dlist = new List<Timer>();
	// The fraction of a millisecond not yet handed to the timers.
	float m_msRest;

	/// <summary>
	/// 开始倒计时
	/// </summary>
	/// <param name="duration">持续时间</param>
	/// <param name="triggerTime">定时触发时间点（单位：秒，整数）</param>
	/// <param name="onStart">开始时触发的事件</param>
	/// <param name="onUpdate">进行中定时触发的事件(参数为当前时间)</param>
	/// <param name="onComplete">结束时触发的事件</param>
	/// <param name="onPause">暂停时触发的事件</param>
	/// <param name="onContinue">继续时触发的事件</param>
	/// <returns></returns>
	public Timer StartTimer(int duration, int triggerTime = -1,
		Action onStart = null, Action<int> onUpdate = null, Action onComplete = null, Action onPause = null, Action onContinue = null)
	{
		return _Start(duration, triggerTime, onStart, onUpdate, onComplete, onPause, onContinue);
	}

	/// <summary>
	/// The timer is registered already initialised, and the caller keeps the handle for pause or
	/// delete.
	/// </summary>
	Timer _Start(int duration, int triggerTime,
		Action onStart = null, Action<int> onUpdate = null, Action onComplete = null, Action onPause = null, Action onContinue = null)
	{
		Timer timer = new Timer();
		timer.Init(duration);
		timer.TriggerTime = triggerTime;
		timer.OnStart = onStart;
		timer.OnUpdate = onUpdate;
		timer.OnComplete = onComplete;
		timer.OnPause = onPause;
		timer.OnContinue = onContinue;
		m_list.Add(timer);
		return timer;
	}

	/// <summary>
	/// 获取已经初始化好的Timer
	/// </summary>
	/// <returns></returns>
	public Timer GetTimer()
	{
		// Returns an unregistered timer. It is updated only after AddTimer.
		return new Timer();
	}

	public void AddTimer(Timer timer)
	{
		m_list.Add(timer);
	}

	/// <summary>
	/// Returns false when the timer was not in the list. It is killed either way.
	/// </summary>
	public bool DeleTimer(Timer timer)
	{
		timer.Kill(false);
		return m_list.Remove(timer);
	}

	public void DeleAllTimer()
	{
		foreach (var item in m_list)
		{
			item.Kill(false);
		}
		m_list.Clear();
	}

	/// <summary>
	/// Only Start, Complete and Kill states are updated; all other states are skipped. Complete and
	/// Kill timers get one more Update before removal.
	/// </summary>
	void LateUpdate()
	{
		m_msRest += Time.deltaTime * 1000;
		int deltaMs = (int)m_msRest;
		m_msRest -= deltaMs;
		// A copy is walked, so a callback may start or delete timers.
		foreach (var item in m_list.ToArray())
		{
			switch (item.State)
			{
				case ETimerStateType.Start:
					break;
				case ETimerStateType.Complete:
				case ETimerStateType.Kill:
					m_dlist.Add(item);
					break;
				default:
					continue;
			}
			item.Update(deltaMs);
		}
		if (m_dlist.Count > 0)
		{
			foreach (var item in m_dlist)
			{
				DeleTimer(item);
			}
			m_dlist.Clear();
		}
	}
}
