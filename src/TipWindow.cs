/*
 * Shows a short text tip that pops in over 0.2 s, stays for 1.5 s, shrinks over 0.2 s and then
 * deactivates the window. A null or empty string closes it at once.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TipWindow : WindowView
{
    Transform content;
    Text contentText;

    private void Awake()
    {
        content = transform.Find("Content");
        // Starts at zero scale so the first open grows from nothing; each hide ends at zero scale
        // again.
        content.localScale = Vector3.zero;
        contentText = content.Find("Text").GetComponent<Text>();
    }

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);

        string str = args as string;
        if (str == null || str == string.Empty)
        {
            Close();
            return;
        }
        contentText.text = str;

        // Opening again while a tip is showing stops the old timer and tweens, so the new text
        // gets its full 1.5 s.
        StopAllCoroutines();
        content.DOKill();

        content.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
        StartCoroutine(Logic());
    }

    void OnDisable()
    {
        StopAllCoroutines();
        content.DOKill();
    }

    IEnumerator Logic()
    {
        yield return new WaitForSeconds(1.5f);
        content.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack).onComplete += () =>
        {
            gameObject.SetActive(false);
        };
    }
}
