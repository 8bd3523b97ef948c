/*
 * Shows withdraw instructions: a rich-text message with size and color tags around one word, line
 * breaks and GameRunData.weixin_id, plus the device id as an identifier. The close button closes
 * the window.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WithdrawWindow : WindowView
{
    Text text;
    Text flagText;
    Button closeBtn;

    private void Awake()
    {
        text = Find<Text>("Content/Text");
        closeBtn = Find<Button>("Content/CloseBtn");
        flagText = Find<Text>("Content/Flag");

        closeBtn.onClick.AddListener(OnClickClose);
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);

        text.text = $"请<size=45><color=red>截图</color></size>添加客服微信\r\n" +
            $"{GameRunData.weixin_id}\r\n领取红包";

        flagText.text = $"标识符：{GameData.deviceId}";
    }

    protected virtual void OnClickClose()
    {
        Close();
    }
}
