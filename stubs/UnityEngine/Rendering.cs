// Stand-in for the Unity engine (not Unity itself): plain holders for rendering, animation and audio.
// Nothing is drawn or heard; the values that the scripts set are kept so that they can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat }
    public enum TextAnchor { MiddleCenter }
    public enum TextAlignment { Center }
    public enum RenderMode { ScreenSpaceOverlay }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] m_Pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            // The format and mipChain arguments are ignored; only a flat colour array of width
            // times height is kept.
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates index the flat array directly, so an x past the width lands in the next row
        /// and an index outside the array throws; Unity clamps or repeats such coordinates by the
        /// wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => m_Pixels[y * width + x] = color;
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { rect = rect, name = texture != null ? texture.name : "" };
    }

    public class Shader : Object
    {
        private static readonly List<string> s_Properties = new List<string>();

        /// <summary>
        /// IDs are positions in a list, in the order names are first seen and starting at 0, not
        /// the IDs Unity hands out.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!s_Properties.Contains(name)) s_Properties.Add(name);
            return s_Properties.IndexOf(name);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector2> m_Vectors = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Shader shader) { }

        public void SetVector(string name, Vector2 value) => m_Vectors[name] = value;
        public void SetFloat(string name, float value) => m_Floats[name] = value;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => m_Colors[nameID] = value;
        public Color GetColor(int nameID) => m_Colors.TryGetValue(nameID, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
        public void Clear() => m_Colors.Clear();
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public int sortingOrder { get; set; }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block.m_Colors.Clear();
            foreach (var pair in properties.m_Colors) m_Block.m_Colors[pair.Key] = pair.Value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            foreach (var pair in m_Block.m_Colors) dest.m_Colors[pair.Key] = pair.Value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class MeshRenderer : Renderer { }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects())
                    if (go.activeInHierarchy && go.CompareTag("MainCamera") && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Read-only here and always derived from Screen; Unity's Camera.aspect can also be set.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    // ─── animation ───

    public struct AnimationEvent
    {
        public string functionName;
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public float length { get; set; }
        public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);
    }

    /// <summary>An animator controller's states by name: each with its clip and its state machine behaviours.</summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, (AnimationClip clip, List<StateMachineBehaviour> behaviours)> m_States =
            new Dictionary<string, (AnimationClip, List<StateMachineBehaviour>)>();

        public AnimationClip[] animationClips
        {
            get
            {
                var clips = new List<AnimationClip>();
                foreach (var state in m_States.Values) if (state.clip != null) clips.Add(state.clip);
                return clips.ToArray();
            }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo { }

    /// <summary>
    /// Keeps parameters and the state played; runs no state machine. A trigger or Play that names one of the
    /// controller's states enters it: the old state's behaviours get OnStateExit, the new one's OnStateEnter,
    /// and the new clip's events are sent to the object.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private string m_State = "";

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void ResetTrigger(string name) => m_Bools[name] = false;

        public void SetTrigger(string name)
        {
            m_Bools[name] = true;
            if (runtimeAnimatorController != null && runtimeAnimatorController.m_States.ContainsKey(name)) Play(name, 0, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            var states = runtimeAnimatorController?.m_States;
            if (states != null && states.TryGetValue(m_State, out var old))
                foreach (StateMachineBehaviour b in old.behaviours) b.OnStateExit(this, new AnimatorStateInfo(), layer);
            m_State = stateName;
            if (states == null || !states.TryGetValue(stateName, out var entered)) return;
            foreach (StateMachineBehaviour b in entered.behaviours) b.OnStateEnter(this, new AnimatorStateInfo(), layer);
            if (entered.clip != null)
                foreach (AnimationEvent e in entered.clip.m_Events) gameObject.SendMessage(e.functionName);
        }

    }

    // ─── audio ───

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        internal AudioClip m_LastOneShot;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying only changes here, set by whether a clip is assigned; nothing plays, so it
        /// never falls back when a clip would have ended, as it does in Unity.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void PlayOneShot(AudioClip oneShot) => m_LastOneShot = oneShot;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
