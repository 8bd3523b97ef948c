/*
 * Loads a UI prefab from Resources by name under UIResRoot.
 */
using UnityEngine;

public class ViewResource
{
    public static string UIResRoot = "UI/";
    public static GameObject LoadPrefab(string name)
    {
        return (GameObject)Resources.Load(UIResRoot + "[" + name);
    }

}
