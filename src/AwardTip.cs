/*
 * Shows the "Tip" child only while GameRunData holds award records, rechecking on enable and on
 * every award-record change.
 */
using UnityEngine;
using UnityEngine.UI;

public class AwardTip : MonoBehaviour
{
    Transform tip;

    void Awake()
    {
        tip = transform.Find("Tip");
    }

    private void OnEnable()
    {
        RefreshTip();
        GameRunData.awardRecordChange += RefreshTip;
    }

    private void OnDisable()
    {
        GameRunData.awardRecordChange -= RefreshTip;
    }

    /// <summary>
    /// The int argument is ignored; only the record count matters.
    /// </summary>
    void RefreshTip(int a = 0)
    {
        tip.gameObject.SetActive(GameRunData.awardRecords.Count != 0);
    }
}
