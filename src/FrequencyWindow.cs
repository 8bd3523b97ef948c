/*
 * Shows a window reporting a note count passed in when opened, and hides itself when its OK button
 * is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrequencyWindow : WindowView
{
    private Button okBtn;
    private Text noteCountText;

    private void Awake()
    {
        Transform content = transform.Find("Content");//自身transform 也在hierarchy中
        okBtn = content.Find("OkButton").GetComponent<Button>();
        noteCountText = content.Find("Note/Text").GetComponent<Text>();
        okBtn.onClick.AddListener(OnClickOk);
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);
        // Args must be a boxed int; null or any other type makes this cast throw.
        int count = (int)args;
        noteCountText.text = "×" + count;
    }

    private void OnClickOk()
    {
        this.gameObject.SetActive(false);
    }


}
