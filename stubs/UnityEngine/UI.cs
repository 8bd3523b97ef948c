// Stand-in for the Unity engine: uGUI (UI, Events, EventSystems), camera, canvas group, textures,
// audio and the Animator members PanelView calls. No rendering and no sound device: only state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToList()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (var c in calls.ToList()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour { public Color color = Color.white; }
    public class Image : Graphic { }
    public class RawImage : Graphic { public Texture texture; }
    public class Text : Graphic { public string text = ""; }

    public class Selectable : UIBehaviour
    {
        /// <summary>
        /// Looks up an Image on the same object. In Unity, Selectable.image returns the target
        /// graphic cast to Image.
        /// </summary>
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Invokes onClick on every call. Unity's Button first ignores clicks that are not
            // left-button or that reach an inactive or non-interactable button.
            onClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour { }

    // A toggle whose parent has a ToggleGroup belongs to it: turning it on turns the others off.
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        ToggleGroup group => transform.parent?.GetComponent<ToggleGroup>();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value && group != null)
                    foreach (Transform t in transform.parent)
                        if (t != transform && t.GetComponent<Toggle>() is Toggle other) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isOn && group != null) return;
            isOn = !isOn;
        }
    }
}

namespace UnityEngine
{
    public class Camera : Behaviour { }
    public class CanvasGroup : Behaviour { public float alpha = 1; }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public void LoadRawTextureData(byte[] rgba) => data = rgba;
        /// <summary>
        /// Does nothing here. In Unity, Apply uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        public bool LoadImage(byte[] bytes)
        {
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = img.Width;
                height = img.Height;
                data = img.Data;
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public enum AudioType { UNKNOWN, MPEG, WAV }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        // The length comes from the WAV header, or from a scan of the MPEG frames.
        internal static AudioClip From(string name, byte[] b)
        {
            var clip = new AudioClip { name = name };
            if (b.Length > 44 && b[0] == 'R' && b[1] == 'I' && b[8] == 'W')
            {
                int byteRate = BitConverter.ToInt32(b, 28);
                for (int i = 12; i + 8 <= b.Length; i += 8 + BitConverter.ToInt32(b, i + 4))
                    if (b[i] == 'd' && b[i + 1] == 'a' && b[i + 2] == 't' && b[i + 3] == 'a')
                        clip.length = (float)BitConverter.ToInt32(b, i + 4) / byteRate;
                return clip;
            }
            int[] rates = { 44100, 48000, 32000 };
            int[] kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
            for (int i = 0; i + 4 <= b.Length;)
            {
                int br = b[i + 2] >> 4, sr = (b[i + 2] >> 2) & 3;
                if (b[i] != 0xFF || (b[i + 1] & 0xFE) != 0xFA || br == 0 || br == 15 || sr == 3) { i++; continue; }
                clip.length += 1152f / rates[sr];
                i += 144000 * kbps[br] / rates[sr] + ((b[i + 2] >> 1) & 1);
            }
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1, pitch = 1;
        public bool isPlaying { get; private set; }
        float time;

        public void Play()
        {
            isPlaying = clip != null;
            if (!paused) time = 0;
            paused = false;
        }

        bool paused;
        public void Pause() { paused = isPlaying; isPlaying = false; }
        public void Stop() { isPlaying = paused = false; time = 0; }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime * pitch;
            if (time < clip.length) return;
            if (loop) time = clip.length > 0 ? time % clip.length : 0;
            else Stop();
        }
    }

    public class AnimationClip : Object
    {
        /// <summary>
        /// These are fixed values: the clip is always empty with zero length. Unity reports the
        /// clip the Animator is actually playing.
        /// </summary>
        public bool empty => true;
        public float length => 0;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip => new AnimationClip();
    }

    // Prefabs carry no Animator: only the members PanelView calls.
    public class Animator : Behaviour
    {
        /// <summary>
        /// Ignores the state name. Unity's Animator would switch to that state.
        /// </summary>
        public void Play(string stateName) { }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new[] { new AnimatorClipInfo() };
    }
}
