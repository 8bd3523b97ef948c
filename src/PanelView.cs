/*
 * Base for UI panels that show and hide their own GameObject, playing the Animator states "Open"
 * and "Close" when an Animator is present. Open stores its arguments in _Args, cancels any pending
 * close coroutine, activates the object, calls the OnOpen hook and then plays the open state.
 * Close starts a coroutine that plays the close state, waits one frame plus the clip's length,
 * then deactivates the object and calls OnClosed. Helper methods find child controls by path and
 * attach or detach click handlers through UIEventTrigger.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;


public abstract class PanelView : MonoBehaviour
{
    private const string c_OPENVIEW = "Open";
    private const string c_CLOSEVIEW = "Close";

    /// <summary>
    /// Cached once in Awake; it is null when the panel has no Animator, and then open and close
    /// skip animation entirely.
    /// </summary>
    private Animator animator;
    private bool m_openOne = false;
    /// <summary>
    /// Handle of the running close coroutine, kept so a later Open can stop it.
    /// </summary>
    private Coroutine m_closing;

    /// <summary>
    /// Reads only the object's own active flag, so a panel under an inactive parent still counts as
    /// open.
    /// </summary>
    public bool IsOpen
    {
        get { return gameObject.activeSelf; }
    }

    protected object _Args;

    /// <summary>
    /// Subclasses hook in through OnAwake because this Awake is private.
    /// </summary>
    void Awake()
    {
        animator = GetComponent<Animator>();
        OnAwake();
    }

    protected virtual void OnAwake()
    { }

    protected virtual void OnEnable()
    { }

    public virtual void Open(object args = null)
    {
        // Stored before activation, so OnEnable overrides, which run during SetActive(true),
        // already see the new _Args.
        _Args = args;

        if (m_openOne == false)
        {
            m_openOne = true;
        }

        // A close still waiting on its animation is cancelled, so it cannot hide the reopened panel.
        if (m_closing != null)
        {
            StopCoroutine(m_closing);
            m_closing = null;
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        // OnOpen runs before the open animation starts, and it runs on every Open even when the
        // panel was already active.
        OnOpen(args);

        if (animator)
        {
            animator.Play(c_OPENVIEW);
        }
    }

    protected virtual void OnOpen(object args = null)
    { }

    public virtual void Close(object args = null)
    {
        // An inactive panel gets no coroutine, so OnClosed is not called for it.
        if (IsOpen)
        {
            m_closing = StartCoroutine(IECloseView(args));
        }
    }

    protected virtual void OnClosed(object args = null)
    { }

    IEnumerator IECloseView(object args)
    {
        if (animator != null)
        {
            //关闭
            animator.Play(c_CLOSEVIEW);
            // The frame wait lets the Animator switch states, so GetCurrentAnimatorClipInfo
            // reports the close clip rather than the one playing before.
            yield return new WaitForEndOfFrame();

            //等待动画
            AnimationClip clip = animator.GetCurrentAnimatorClipInfo(0)[0].clip;
            // For example, a 0.3 second close clip keeps the panel visible about 0.3 seconds after
            // the frame wait, and an empty clip adds no wait.
            yield return new WaitForSeconds(clip.empty ? 0 : clip.length);
        }

        //失活
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);

            OnClosed(args);
        }

    }

    /// <summary>
    /// The path is relative to this panel, such as "Top/Button". A missing child logs an error and
    /// returns null, and a found child without T returns whatever GetComponent gives.
    /// </summary>
    public T Find<T>(string controlName) where T : UIBehaviour
    {
        Transform trans = transform.Find(controlName);
        if (trans != null)
        {
            return trans.GetComponent<T>();
        }
        else
        {
            Debug.LogError(string.Format("未找到UI控件：{0}", controlName));
            return null;
        }
    }

    #region  trigger
    /// <summary>
    /// This overload adds the handler to onClickWithName, whose handlers take a string.
    /// </summary>
    public void AddUIClickListener(string controlName, System.Action<string> listener)
    {
        Transform transform = this.transform.Find(controlName);
        if (transform != null)
        {
            UIEventTrigger.Get(transform).onClickWithName += listener;
        }
        else
        {
            Debug.LogError(string.Format("未找到UI控件：{0}", controlName));
        }
    }

    public void AddUIClickListener(string controlName, System.Action listener)
    {
        Transform transform = this.transform.Find(controlName);
        if (transform != null)
        {
            UIEventTrigger.Get(transform).onClick += listener;
        }
        else
        {
            Debug.LogError(string.Format("未找到UI控件：{0}", controlName));
        }
    }

    public void AddUIClickListener(RectTransform transform, System.Action listener)
    {
        if (transform != null)
        {
            UIEventTrigger.Get(transform).onClick += listener;
        }
    }

    public void AddUIClickListener(UIBehaviour target, System.Action listener)
    {
        if (target != null)
        {
            UIEventTrigger.Get(target).onClick += listener;
        }
    }
    #endregion

    public void RemoveUIClickListener(string controlName, System.Action<string> listener)
    {
        Transform transform = this.transform.Find(controlName);
        if (transform != null)
        {
            // Handlers are removed only where HasExistOn reports an existing trigger.
            if (UIEventTrigger.HasExistOn(transform))
            {
                UIEventTrigger.Get(transform).onClickWithName -= listener;
            }
        }
        else
        {
            Debug.LogError(string.Format("未找到UI控件：{0}", controlName));
        }
    }
    public void RemoveUIClickListener(string controlName, System.Action listener)
    {
        Transform transform = this.transform.Find(controlName);
        if (transform != null)
        {
            if (UIEventTrigger.HasExistOn(transform))
            {
                UIEventTrigger.Get(transform).onClick -= listener;
            }
        }
        else
        {
            Debug.LogError(string.Format("未找到UI控件：{0}", controlName));
        }
    }

    public void RemoveUIClickListener(UIBehaviour target, System.Action listener)
    {
        if (target != null && UIEventTrigger.HasExistOn(target.transform))
        {
            UIEventTrigger.Get(target).onClick -= listener;
        }
    }

    public void RemoveUIClickListeners(string controlName)
    {
        Transform transform = this.transform.Find(controlName);
        if (transform != null)
        {
            if (UIEventTrigger.HasExistOn(transform))
            {
                // Assigning null drops every onClick handler at once, while onClickWithName
                // handlers stay in place.
                UIEventTrigger.Get(transform).onClick = null;
            }
        }
        else
        {
            Debug.LogError(string.Format("未找到UI控件：{0}", controlName));
        }
    }

    public void RemoveUIClickListeners(UIBehaviour target)
    {
        if (target != null && UIEventTrigger.HasExistOn(target.transform))
        {
            UIEventTrigger.Get(target).onClick = null;
        }
    }
}
