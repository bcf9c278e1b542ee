// A plain stand-in for the Unity engine, written for these scripts: the built-in components the
// scripts use (camera, canvas, renderers, text mesh, animator, audio source). Nothing is drawn or
// played; they keep the values that the scripts and the host read.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public float orthographicSize = 5f;

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                return cameras.Find(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy && c.tag == "MainCamera");
            }
        }

        /// <summary>The screen centre is the camera's position; the screen's height spans 2 * orthographicSize.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            Vector3 at = transform.position;
            return new Vector3(at.x + (screen.x - Screen.width / 2f) * unitsPerPixel, at.y + (screen.y - Screen.height / 2f) * unitsPerPixel, screen.z);
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class Renderer : Component
    {
        private MaterialPropertyBlock stored = new MaterialPropertyBlock();

        public bool enabled = true;

        /// <summary>Fills the block with the values last set on this renderer.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock block) => block.CopyFrom(stored);

        /// <summary>Keeps a copy of the block's values.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock block)
        {
            stored = new MaterialPropertyBlock();
            stored.CopyFrom(block);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>Per-renderer shader values by property name.</summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : new Color(0f, 0f, 0f, 0f);

        public void Clear()
        {
            floats.Clear();
            colors.Clear();
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (var pair in other.floats)
            {
                floats[pair.Key] = pair.Value;
            }
            foreach (var pair in other.colors)
            {
                colors[pair.Key] = pair.Value;
            }
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public struct AnimatorStateInfo
    {
        /// <summary>The hash of the state (0 before any CrossFade).</summary>
        public int fullPathHash;

        /// <summary>Seconds spent in the state; every state lasts one second, so 1 = finished.</summary>
        public float normalizedTime;
    }

    /// <summary>Plays states by hash; each lasts one second.</summary>
    public class Animator : Behaviour
    {
        private int stateHash;
        private float stateStartTime;

        /// <summary>FNV-1a of the UTF-8 bytes, the same in every run.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }

        public void CrossFade(string stateName, float transitionDuration) => CrossFade(StringToHash(stateName), transitionDuration);

        public void CrossFade(int stateHashName, float transitionDuration)
        {
            stateHash = stateHashName;
            stateStartTime = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float time = stateHash == 0 ? 0f : Time.time - stateStartTime;
            return new AnimatorStateInfo { fullPathHash = stateHash, normalizedTime = time };
        }
    }

    /// <summary>Records what would play; nothing is heard.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }
}
