/*
 * Displays the current frequency count and a countdown text, subscribing to GameRunData's
 * frequency-change and countdown events only while enabled. At or above maxFrequency the timer
 * shows the full label instead of a time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NoteWidget : MonoBehaviour
{
    Text numberText;

    Text timerText;

    void Awake()
    {
        numberText = transform.Find("Number").GetComponent<Text>();
        timerText = transform.Find("Timer").GetComponent<Text>();
    }

    private void OnEnable()
    {
        numberText.text = "×" + GameRunData.frequency;
        if(GameRunData.frequency >= GameRunData.maxFrequency)
        {
            timerText.text = "已满";
        }
        else
        {
            timerText.text = "00:00:00";
        }
        GameRunData.frequencyChange += OnFrequencyChange;
        GameRunData.frequencyCountDown += FrequencyCountDown;
    }
    private void OnDisable()
    {
        GameRunData.frequencyChange -= OnFrequencyChange;
        GameRunData.frequencyCountDown -= FrequencyCountDown;
    }

    void OnFrequencyChange(int newValue)
    {
        numberText.text = "×" + newValue;
        if (GameRunData.frequency >= GameRunData.maxFrequency)
        {
            timerText.text = "已满";
        }
    }

    void FrequencyCountDown(int time, bool completed)
    {
        if (!completed)
        {
            // The value is taken as milliseconds, so 90000 becomes "00:01:30".
            timerText.text = new TimeSpan(0, 0, 0, 0,time).ToString();
        }
        else
        {
            // On completion the count is reread from GameRunData, and GameLogic decides between
            // the full label and a zero time.
            timerText.text = GameLogic.CheckFrequencyOver() ? "已满" : "00:00:00";
            numberText.text = "×" + GameRunData.frequency;
        }
    }
}
