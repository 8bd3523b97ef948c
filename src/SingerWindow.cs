/*
 * Reuses the StageWindow item list for lead members and adds a boy toggle that sets the lead's
 * sex. Toggling sends a change request; if it fails, the toggle is set back to
 * GameRunData.currentSex, and SexChange events keep it in step while the window is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SingerWindow : StageWindow
{
    protected ToggleGroup toggleGroup;
    protected Toggle toggleBoy;
    protected override void Awake()
    {
        base.Awake();

        var content = transform.Find("Content");
        toggleGroup = content.Find("Toggles").GetComponent<ToggleGroup>();
        toggleBoy = toggleGroup.transform.Find("Boy").GetComponent<Toggle>();
        toggleBoy.onValueChanged.AddListener(OnChoseSexChange);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        RefreshSexToggle();
        GameRunData.SexChange += OnSexChange;
    }

    protected virtual void OnDisable()
    {
        GameRunData.SexChange -= OnSexChange;
    }

    protected override List<GetatableData> GetGetatableDatas()
    {
        return GameRunData.memberDatas;
    }

    protected override void UpdateItem(Transform item, GetatableData data)
    {
        Text name = item.Find("Name").GetComponent<Text>();
        Text des = item.Find("Des").GetComponent<Text>();
        GameObject selected = item.Find("Selected").gameObject;

        name.text = data.name;
        des.text = $"完成第{data.step}关";
        // With a current level of 3, items up to level 3 hide their step text, and only the
        // level-3 item shows Selected.
        if (GameRunData.currentMember.level >= data.level)
        {
            des.gameObject.SetActive(false);
        }
        selected.gameObject.SetActive(GameRunData.currentMember.level == data.level);
    }

    void RefreshSexToggle()
    {
        // Any sex other than 2 shows the boy toggle as on.
        toggleBoy.isOn = GameRunData.currentSex != 2;
    }

    void OnSexChange(int sex)
    {
        RefreshSexToggle();
    }

    void OnChoseSexChange(bool value)
    {
        Debug.Log($"性别变更：{value}");

        // Toggle on means sex 1, and off means sex 2.
        int sex = value ? 1 : 2;

        // Setting isOn in RefreshSexToggle fires this listener too; the computed sex then equals
        // currentSex, so no second request goes out.
        if (sex == GameRunData.currentSex)
        {
            return;
        }

        LoadingWidget.LoadStart();
        GameLogic.RequsetChangeSex(sex, (succeed) =>
        {
            LoadingWidget.LoadEnd();
            // On failure the toggle returns to the stored sex.
            if (!succeed) RefreshSexToggle();
        });
    }
}
