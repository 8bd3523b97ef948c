/*
 * Window base whose open and close hooks are empty and skip base behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WindowView : PanelView
{
    protected override void OnOpen(object args = null)
    {
    }

    protected override void OnClosed(object args = null)
    {
    }

}
