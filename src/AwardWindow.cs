// The game's own award window: shows the award just granted.
using UnityEngine.UI;

public class AwardWindow : WindowView
{
    Text text;

    protected override void OnAwake()
    {
        text = Find<Text>("Content/Text");
        Find<Button>("Content/OkBtn").onClick.AddListener(() => Close());
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);
        var award = args as AwardRecordData;
        text.text = "恭喜获得" + award?.name;
    }
}
