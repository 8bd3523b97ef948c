/*
 * Shows a guide overlay for the object array [RectTransform target, Action callback].
 * HollowOutMask leaves the target visible, and a finger image bobs over it. A click on the target
 * runs the callback and closes the window; a null target closes it at once. OnDisable clears the
 * callback, the tween and the click handler.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class HollowWindow : WindowView
{
    RectTransform target;
    Action compltedAction;
    #region 需要的组件

    RectTransform fingerImage;
    HollowOutMask outMask;


    #endregion

    void Awake()
    {
        fingerImage = transform.Find("FingerImage") as RectTransform;
        outMask = transform.Find("OutMask").GetComponent<HollowOutMask>();

    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }


    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);
        //参数
        var array = args as object[];
        var target = (RectTransform)array[0];
        if (target == null)
        {
            Close();
            return;
        }
        this.target = target;
        compltedAction = array[1] as Action;

        outMask.SetTarget(this.target);

        UIEventTrigger.Get(target).onClick += OnClickTarget;
        fingerImage.position = target.position;
        // The finger moves 1.5 world units on each axis over 0.5 s and back, forever.
        fingerImage.DOMove(fingerImage.position + Vector3.one * 1.5f, 0.5f)
            .SetLoops(-1, LoopType.Yoyo);


    }
    void OnDisable()
    {
        compltedAction = null;
        fingerImage.transform.DOKill();
        UIEventTrigger.Get(target).onClick -= OnClickTarget;
    }

    void OnClickTarget()
    {
        compltedAction?.Invoke();
        Close();
        UIEventTrigger.Get(target).onClick -= OnClickTarget;
    }
}
