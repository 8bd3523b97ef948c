// The game's own work queue: queued coroutines run one after another.
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs queued coroutines one after another on a single runner coroutine, which the first enqueue
/// starts when the queue is idle.
/// </summary>
public class CoroutineManager : MonoBehaviourSingleton<CoroutineManager>
{
    private readonly Queue<IEnumerator> _works = new Queue<IEnumerator>();
    private bool _running;

    public void EnqueueWork(IEnumerator work)
    {
        _works.Enqueue(work);
        if (!_running)
        {
            _running = true;
            StartCoroutine(RunWorks());
        }
    }

    IEnumerator RunWorks()
    {
        while (_works.Count > 0)
        {
            yield return _works.Dequeue();
        }
        // The flag is cleared only after the queue drains, so the next EnqueueWork starts a new
        // runner.
        _running = false;
    }
}
