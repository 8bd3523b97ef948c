/*
 * Lists pickable items in a scroll view, using stage data by default; subclasses swap in their own
 * list and their own per-item drawing. OnEnable clones the template item until there are enough
 * children, and OnOpen shows one child per data entry, hides the rest and draws each one through
 * UpdateItem. The close button only deactivates the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageWindow : WindowView
{
    protected GameObject item;
    protected Transform itemParent;
    protected Button closeBtn;

    protected virtual void Awake()
    {
        Transform content = transform.Find("Content");
        item = content.Find("Item").gameObject;
        itemParent = content.Find("ScrollRect/Content");
        closeBtn = content.Find("CloseBtn").GetComponent<Button>();

        closeBtn.onClick.AddListener(OnClickBtn);
    }

    protected virtual List<GetatableData> GetGetatableDatas()
    {
        return GameRunData.stageDatas;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        //生成 Item
        int currentChildCount = itemParent.transform.childCount;
        // Clones only the shortfall: 5 entries and 2 children give 3 clones; with more children
        // than entries the count is negative and nothing is cloned.
        int targetCount = GetGetatableDatas().Count - currentChildCount;
        for (int i = 0; i < targetCount; i++)
        {
            Instantiate(item, itemParent);
        }
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);

        for (int i = 0; i < itemParent.childCount; i++)
        {
            var child = itemParent.GetChild(i);
            // Children left over from a longer list are hidden rather than destroyed.
            if (i >= GetGetatableDatas().Count)
            {
                child.gameObject.SetActive(false);
                continue;
            }
            child.gameObject.SetActive(true);
            UpdateItem(child, GetGetatableDatas()[i]);
        }
    }

    protected virtual void UpdateItem(Transform item, GetatableData data)
    {
        Text name = item.Find("Name").GetComponent<Text>();
        Text des = item.Find("Des").GetComponent<Text>();
        GameObject selected = item.Find("Selected").gameObject;

        name.text = data.name;
        des.text = $"完成第{data.step}关";
        // Step text is hidden for items the player has already reached; only the item matching the
        // current stage level shows Selected.
        if (GameRunData.currentStage.level >= data.level)
        {
            des.gameObject.SetActive(false);
        }
        selected.gameObject.SetActive(GameRunData.currentStage.level == data.level);
    }

    protected virtual void OnClickBtn()
    {
        gameObject.SetActive(false);
    }
}
