// The game's own main-thread dispatcher: actions posted from any thread run in Update.
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class UnityDispatcher : MonoBehaviour
{
    private static readonly ConcurrentQueue<Action> _tasks = new ConcurrentQueue<Action>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        DontDestroyOnLoad(new GameObject("[UnityDispatcher]", typeof(UnityDispatcher)));
    }

    public static void PostTask(Action task)
    {
        _tasks.Enqueue(task);
    }

    void Update()
    {
        while (_tasks.TryDequeue(out var task))
        {
            task();
        }
    }
}
