/*
 * Plays background music and sound effects from one scene object. Awake indexes the inspector
 * clips by name, takes the object's first AudioSource as the looping background channel and loads
 * volume and pitch settings from PlayerPrefs, and the static methods depend on that having run.
 * Each effect plays on a child AudioSource that is taken from a stack pool or created on demand.
 * It is tracked in the active list while it sounds, and a coroutine returns it to the pool once
 * the clip should have ended. The setters update the live sources, the static defaults and
 * PlayerPrefs together.
 */
using System.Collections.Generic;
using UnityEngine;


public class AudioManager : MonoBehaviourSingleton<AudioManager>
{
    public AudioClip[] AudioClipArray;
    private static Dictionary<string, AudioClip> _DicAudioClipLib;
    private static AudioSource[] _AudioSourceArray;
    private static AudioSource _AudioSource_BackgroundAudio;
    private static List<AudioSource> _AudioSource_ActiveEffect;
    private static Stack<AudioSource> _AudioSource_EffectAudioPool;

    public static float AudioBackgroundVolumns = 1;
    public static float AudioEffectVolumns = 1;

    public static float AudioBackgroundPitch = 1;
    public static float AudioEffectPitch = 1;

    protected override void Awake()
    {
        base.Awake();

        _DicAudioClipLib = new Dictionary<string, AudioClip>();
        _AudioSource_ActiveEffect = new List<AudioSource>();
        _AudioSource_EffectAudioPool = new Stack<AudioSource>();
        foreach (AudioClip AudioClipItem in AudioClipArray)
        {
            // Keys are clip names, so two clips with the same name make Add throw during Awake.
            _DicAudioClipLib.Add(AudioClipItem.name, AudioClipItem);
        }

        _AudioSourceArray = GetComponents<AudioSource>();
        // At least one AudioSource must be on this object; index 0 becomes the background channel.
        _AudioSource_BackgroundAudio = _AudioSourceArray[0];

        // GetFloat without a default yields 0 for a missing key, so this check passes when nothing
        // is saved and the second read then falls back to 1; only a stored negative value is
        // skipped, which leaves the current static value.
        if (PlayerPrefs.GetFloat("AudioBackgroundVolumns") >= 0)
        {
            AudioBackgroundVolumns = PlayerPrefs.GetFloat("AudioBackgroundVolumns", 1);
            _AudioSource_BackgroundAudio.volume = AudioBackgroundVolumns;
        }

        if (PlayerPrefs.GetFloat("AudioEffectVolumns") >= 0)
        {
            AudioEffectVolumns = PlayerPrefs.GetFloat("AudioEffectVolumns", 1);
        }

        // Pitch uses HasKey instead, so an unsaved pitch keeps the field's value of 1.
        if (PlayerPrefs.HasKey("AudioBackgroundPitch"))
        {
            AudioBackgroundPitch = PlayerPrefs.GetFloat("AudioBackgroundPitch", 1);
        }

        if (PlayerPrefs.HasKey("AudioEffectPitch"))
        {
            AudioEffectPitch = PlayerPrefs.GetFloat("AudioEffectPitch", 1);
        }

        // Effect pitch is not applied here; each effect source receives it when it is played.
        _AudioSource_BackgroundAudio.pitch = AudioBackgroundPitch;
    }

    /// <summary>
    /// Play Background AudioClip, 
    /// </summary>
    public static void PlayBackground(AudioClip audioClip = null)
    {
        // Asking for the clip that is already playing leaves it running instead of restarting it.
        if (_AudioSource_BackgroundAudio.clip == audioClip && _AudioSource_BackgroundAudio.isPlaying)
        {
            return;
        }

        // Volume and pitch are reapplied on every play, so changes to the static fields take
        // effect.
        _AudioSource_BackgroundAudio.volume = AudioBackgroundVolumns;
        _AudioSource_BackgroundAudio.pitch = AudioBackgroundPitch;
        if (audioClip)
        {
            _AudioSource_BackgroundAudio.loop = true;
            _AudioSource_BackgroundAudio.clip = audioClip;
            _AudioSource_BackgroundAudio.Play();
        }
        else if (_AudioSource_BackgroundAudio.clip != null)
        {
            _AudioSource_BackgroundAudio.loop = true;
            _AudioSource_BackgroundAudio.Play();
        }
        else
        {
            Debug.LogWarning("[AudioManager.cs/PlayBackground()] audioClip==null !");
        }
    }

    /// <summary>
    /// Play Background AudioClip, 
    /// </summary>
    public static void PlayBackground(string strAudioName)
    {
        if (!string.IsNullOrEmpty(strAudioName))
        {
            // The dictionary indexer throws KeyNotFoundException for a name that is not in
            // AudioClipArray.
            PlayBackground(_DicAudioClipLib[strAudioName]);
        }
        else
        {
            Debug.LogWarning("[AudioManager.cs/PlayBackground()] strAudioName==null !");
        }
    }

    public static void StopBackgroudAudio()
    {
        if (_AudioSource_BackgroundAudio.isPlaying)
        {
            _AudioSource_BackgroundAudio.Stop();
        }
    }

    public static void PauseBackgroundAudio()
    {
        if (_AudioSource_BackgroundAudio.isPlaying)
        {
            _AudioSource_BackgroundAudio.Pause();
        }
    }

    public static void PlayAudioEffect(AudioClip audioClip)
    {
        AudioSource source = null;
        if (_AudioSource_EffectAudioPool.Count > 0)
        {
            source = _AudioSource_EffectAudioPool.Pop();
        }

        // Unity's overloaded null check also treats a pooled source whose GameObject was destroyed
        // as null, so a new child source is created under the background object.
        if (source == null)
        {
            source = new GameObject("Effect", new System.Type[] { typeof(AudioSource) }).GetComponent<AudioSource>();
            source.transform.parent = _AudioSource_BackgroundAudio.transform;
        }

        source.volume = AudioEffectVolumns;
        source.pitch = AudioEffectPitch;

        if (audioClip)
        {
            source.clip = audioClip;
            source.Play();
            _AudioSource_ActiveEffect.Add(source);
            // The coroutine runs on the singleton instance, so it stops if that object is disabled
            // or destroyed.
            Instance.StartCoroutine(Co_WaitForEnd(source));
        }
        else
        {
            Debug.LogWarning("[AudioManager.cs/PlayAudioEffect()] audioClip==null ! Please Check! ");
        }
    }

    public static void PlayAudioEffect(string strAudioEffctName)
    {
        if (!string.IsNullOrEmpty(strAudioEffctName))
        {
            PlayAudioEffect(_DicAudioClipLib[strAudioEffctName]);
        }
        else
        {
            Debug.LogWarning("[AudioManager.cs/PlayAudioEffectA()] strAudioEffctName==null ! Please Check! ");
        }
    }

    static System.Collections.IEnumerator Co_WaitForEnd(AudioSource source)
    {
        // WaitForSeconds uses scaled time, and pitch is not factored in; for example, a 1.2 s clip
        // returns its source to the pool after 1.6 s of game time.
        yield return new WaitForSeconds(source.clip.length + 0.4f);
        _AudioSource_ActiveEffect.Remove(source);
        _AudioSource_EffectAudioPool.Push(source);
    }

    /// <summary>
    /// Applies the value to the background channel at once and persists it for the next Awake.
    /// </summary>
    public static void SetAudioBackgroundVolumns(float floAudioBGVolumns)
    {
        _AudioSource_BackgroundAudio.volume = floAudioBGVolumns;
        AudioBackgroundVolumns = floAudioBGVolumns;
        PlayerPrefs.SetFloat("AudioBackgroundVolumns", floAudioBGVolumns);
    }

    /// <summary>
    /// Only sources that are sounding now are changed; pooled ones pick up AudioEffectVolumns when
    /// they are reused.
    /// </summary>
    public static void SetAudioEffectVolumns(float floAudioEffectVolumns)
    {
        for (int i = 0; i < _AudioSource_ActiveEffect.Count; i++)
        {
            _AudioSource_ActiveEffect[i].volume = floAudioEffectVolumns;
        }

        AudioEffectVolumns = floAudioEffectVolumns;
        PlayerPrefs.SetFloat("AudioEffectVolumns", floAudioEffectVolumns);
    }

    public static void SetAudioBackgroundPitch(float floAudioBGPitchs)
    {
        _AudioSource_BackgroundAudio.pitch = floAudioBGPitchs;
        AudioBackgroundPitch = floAudioBGPitchs;
        PlayerPrefs.SetFloat("AudioBackgroundPitch", floAudioBGPitchs);
    }

    /// <summary>
    /// As with volume, pooled sources get AudioEffectPitch on their next play.
    /// </summary>
    public static void SetAudioEffectPitch(float floAudioEffectPitchs)
    {
        for (int i = 0; i < _AudioSource_ActiveEffect.Count; i++)
        {
            _AudioSource_ActiveEffect[i].pitch = floAudioEffectPitchs;
        }

        AudioEffectPitch = floAudioEffectPitchs;
        PlayerPrefs.SetFloat("AudioEffectPitch", AudioEffectPitch);
    }
} // class End
