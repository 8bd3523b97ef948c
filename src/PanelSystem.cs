// The game's own panel manager: one page at a time, windows on top, scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Creates panels on demand from prefabs, caches each one by name, and shows a panel by moving it
/// to the end of its parent's children. Init creates the parent: a camera object that is kept
/// across scene loads. Opening a page closes the current page and reports the old and new names
/// through PageChangeEvent. Windows open on top without touching the current page.
/// </summary>
public class PanelSystem : MonoBehaviourSingleton<PanelSystem>
{
    public event Action<string, string> PageChangeEvent;

    private Transform _root;
    private PanelView _currentPage;
    private string _currentPageName;
    private readonly Dictionary<string, PanelView> _panels = new Dictionary<string, PanelView>();

    public void Init(string rootName)
    {
        var root = new GameObject(rootName, typeof(Camera), typeof(PanelRoot));
        DontDestroyOnLoad(root);
        _root = root.transform;
    }

    public T OpenPage<T>(object args = null) where T : PanelView
    {
        return OpenPage<T>(typeof(T).Name, args);
    }

    public T OpenPage<T>(string name, object args) where T : PanelView
    {
        var page = GetPanel<T>(name);
        if (page == null)
        {
            return null;
        }
        // The name is captured before the switch so PageChangeEvent gets the previous name, which
        // is null for the first page.
        var oldName = _currentPageName;
        if (_currentPage != null)
        {
            // Opening the current page again closes it first and then opens it with the new args.
            _currentPage.Close();
        }
        _currentPage = page;
        _currentPageName = name;
        page.transform.SetAsLastSibling();
        page.Open(args);
        PageChangeEvent?.Invoke(oldName, name);
        return page;
    }

    public T OpenWindow<T>(object args = null) where T : PanelView
    {
        var window = GetPanel<T>(typeof(T).Name);
        if (window == null)
        {
            return null;
        }
        window.transform.SetAsLastSibling();
        window.Open(args);
        return window;
    }

    public void CloseWindow(string name, object args)
    {
        if (_panels.TryGetValue(name, out var window) && window != null)
        {
            window.Close(args);
        }
    }

    public void Clean()
    {
        // A copy of the values is iterated so the dictionary can change during Close. The current
        // page stays open.
        foreach (var panel in new List<PanelView>(_panels.Values))
        {
            if (panel != null && panel != _currentPage)
            {
                panel.Close();
            }
        }
    }

    public void LoadScene(string name, Action onLoaded)
    {
        StartCoroutine(IELoadScene(name, onLoaded));
    }

    IEnumerator IELoadScene(string name, Action onLoaded)
    {
        yield return SceneManager.LoadSceneAsync(name);
        onLoaded?.Invoke();
    }

    T GetPanel<T>(string name) where T : PanelView
    {
        // A cached entry that compares equal to null, such as a destroyed panel under Unity's null
        // rule, is rebuilt from the prefab.
        if (!_panels.TryGetValue(name, out var panel) || panel == null)
        {
            var prefab = ViewResource.LoadPrefab(name);
            if (prefab == null)
            {
                Debug.LogError($"未找到界面：{name}");
                return null;
            }
            var go = Instantiate(prefab, _root);
            go.name = name;
            // If the prefab has no T component, null is cached and the cast below returns null.
            panel = go.GetComponent<T>();
            _panels[name] = panel;
        }
        return (T)panel;
    }
}
