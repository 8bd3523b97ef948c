// The game's own Android bridge helper: the current Unity activity.
using UnityEngine;

public static class Unity2Android
{
    public static AndroidJavaObject UnityPlayerActive =>
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
}
