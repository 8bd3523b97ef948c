// The game's own guide-overlay mask: the target's rect is its hole, in world space.
using UnityEngine;

public class HollowOutMask : MonoBehaviour
{
    public RectTransform target;
    public Rect hole;

    public void SetTarget(RectTransform target)
    {
        this.target = target;
        var size = target.rect;
        var center = target.position;
        hole = new Rect(center.x - size.width / 2, center.y - size.height / 2, size.width, size.height);
    }
}
