// The game's own singleton base: the live instance, else one found, loaded or made.
using UnityEngine;

/// <summary>
/// Gives each subclass one static instance. That is the object that last ran Awake, or else one
/// found in the scene, one instantiated from a Resources prefab named after the type, or a new
/// GameObject with the component.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            if (_instance == null)
            {
                var prefab = Resources.Load<GameObject>(typeof(T).Name);
                var go = prefab != null ? Instantiate(prefab) : new GameObject(typeof(T).Name, typeof(T));
                _instance = go.GetComponent<T>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// A later object's Awake replaces the stored instance, and each instance is kept across scene
    /// loads.
    /// </summary>
    protected virtual void Awake()
    {
        _instance = (T)this;
        DontDestroyOnLoad(gameObject);
    }
}
