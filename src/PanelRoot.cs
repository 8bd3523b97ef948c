// The game's own UI root marker: the object holding every panel and the UI camera.
using UnityEngine;

public class PanelRoot : MonoBehaviour
{
    private static PanelRoot _root;

    void Awake()
    {
        _root = this;
    }

    public static Camera GetUICamera()
    {
        return _root != null ? _root.GetComponent<Camera>() : null;
    }
}
