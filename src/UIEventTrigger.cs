// The game's own click listener: added on any UI object, invoked on its click.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reports pointer clicks on its object through three optional callbacks: a plain one, one with the
/// object's name, and one with the object itself. Get reuses an existing trigger or adds one, so
/// repeated calls share a single component.
/// </summary>
public class UIEventTrigger : MonoBehaviour, IPointerClickHandler
{
    public Action onClick;
    public Action<string> onClickWithName;
    public Action<GameObject> onClickWithObject;

    public static UIEventTrigger Get(Transform target)
    {
        var trigger = target.GetComponent<UIEventTrigger>();
        return trigger != null ? trigger : target.gameObject.AddComponent<UIEventTrigger>();
    }

    public static UIEventTrigger Get(UIBehaviour target)
    {
        return Get(target.transform);
    }

    public static bool HasExistOn(Transform target)
    {
        return target.GetComponent<UIEventTrigger>() != null;
    }

    /// <summary>
    /// All three callbacks fire on each click, in this order.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        onClick?.Invoke();
        onClickWithName?.Invoke(name);
        onClickWithObject?.Invoke(gameObject);
    }
}
