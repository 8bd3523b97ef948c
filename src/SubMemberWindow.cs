/*
 * Lists sub-members. A recruited one (level at or below GameRunData.currentSubMember.level) plays
 * its gif and gets the highlight name color; any other stops its gif and shows a static outline
 * image, which is loaded once through CoroutineManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubMemberWindow : StageWindow
{
    readonly Color normalColor = new Color(0.37890625f, 0.265625f, 0.76953125f);
    readonly Color seclectColor = new Color(0.91015625f, 0.3359375f, 0.359375f);

    protected override List<GetatableData> GetGetatableDatas()
    {
        return GameRunData.subMemberDatas;
    }

    protected override void UpdateItem(Transform item, GetatableData data)
    {
        Text name = item.transform.Find("Name").GetComponent<Text>();
        var image = item.Find("Image").GetComponent<UniGifImage>();
        var rawImage = image.GetComponent<RawImage>();
        name.text = data.name;

        //更新图片
        if (GameRunData.currentSubMember.level >= data.level)
        {
            //加载 gif
            string url = GameLogic.GetSubMemberGifUrl(data.level);
            // The same url means this gif is already set, so the method returns without touching
            // the name color.
            if (url == image.url)
            {
                return;
            }
            image.SetGifFromUrl(url);
            name.color = seclectColor;
        }
        else
        {
            image.Stop();
            name.color = normalColor;

            // An existing texture means the outline was loaded before.
            if (rawImage.texture != null)
            {
                return;
            }
            string webUrl = $"{NetConfig.GetApiUrl("SubMemberDtUrl")}{data.level}.png";
            CoroutineManager.Instance.EnqueueWork(LoadWebImage(webUrl, rawImage));
        }
    }

    /// <summary>
    /// Starts the image load and yields one frame, so the load can run as queued work.
    /// </summary>
    protected IEnumerator LoadWebImage(string url, RawImage rawImage)
    {
        HttpManager.LoadWebImage(url, rawImage);
        yield return null;
    }
}
