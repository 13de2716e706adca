// Stand-in for the Unity engine: camera, sprites, sound, colliders and the animator. Nothing is
// drawn or played: renderers keep their size, audio sources record the clips they were given,
// and animators run the states and timed events of a controller that the host builds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// The first active camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.objects.Where(o => o.CompareTag("MainCamera") && o.activeInHierarchy)
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            var offset = point - transform.position;
            // Ignores the camera's rotation and only works orthographically, unlike Unity, which
            // applies the camera's full transform and projection.
            return new Vector3(offset.x / (2f * orthographicSize * aspect) + 0.5f, offset.y / (2f * orthographicSize) + 0.5f, offset.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            var viewport = WorldToViewportPoint(point);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// Keeps only the rect and pixels per unit and ignores the texture and pivot, unlike Unity,
        /// whose sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { rect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var value) ? value : 0f;
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id))
                ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Renderer : Component
    {
        private Material ownMaterial;

        public int sortingOrder;

        /// <summary>
        /// The first read makes a new blank material that has no properties, unlike Unity, which
        /// gives an instance copy of the shared material.
        /// </summary>
        public Material material => ownMaterial ??= new Material();
    }

    public class SpriteRenderer : Renderer
    {
        private Sprite currentSprite;

        public Vector2 size;
        public Color color = Color.white;

        /// <summary>
        /// Setting a sprite sets the size to the sprite's rect in world units.
        /// </summary>
        public Sprite sprite
        {
            get => currentSprite;
            set
            {
                currentSprite = value;
                if (value)
                    size = new Vector2(value.rect.width / value.pixelsPerUnit, value.rect.height / value.pixelsPerUnit);
            }
        }

        public Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(size.x * Math.Abs(scale.x), size.y * Math.Abs(scale.y), 0f));
            }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Every clip given to PlayOneShot, in order.
        /// </summary>
        public readonly List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) => played.Add(clip);

        /// <summary>
        /// Plays the clip on a new object at the point, which goes once the clip has played.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var source = new GameObject("One shot audio").AddComponent<AudioSource>();
            source.transform.position = position;
            source.PlayOneShot(clip);
            Destroy(source.gameObject, clip.length);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;

        internal abstract Rect WorldRect();

        protected Rect Around(Vector2 halfSize)
        {
            var centre = transform.position + (Vector3)offset;
            return new Rect(centre.x - halfSize.x, centre.y - halfSize.y, halfSize.x * 2f, halfSize.y * 2f);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Rect WorldRect()
        {
            var scale = transform.lossyScale;
            return Around(new Vector2(size.x * Math.Abs(scale.x) / 2f, size.y * Math.Abs(scale.y) / 2f));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Rect WorldRect()
        {
            var scale = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            return Around(new Vector2(r, r));
        }
    }

    /// <summary>
    /// Data the host makes: named states, each with a length in seconds (0 holds until the next
    /// trigger) and events that call a method of the object's scripts at a time in the state.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<(string name, float length, (float time, string method)[] events)> states =
            new List<(string, float, (float, string)[])>();

        public RuntimeAnimatorController AddState(string stateName, float length, params (float time, string method)[] events)
        {
            states.Add((stateName, length, events.OrderBy(e => e.time).ToArray()));
            return this;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;

        public bool IsName(string name) => stateName == name;
    }

    /// <summary>
    /// A trigger named after a state enters it; a state with a length goes back to the first state
    /// at its end. Events are sent to the object's scripts as the state's time passes them.
    /// </summary>
    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        private int state = -1;
        private int entries;
        private float stateTime;
        private int nextEvent;
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public float speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                state = -1;
            }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        /// <summary>
        /// Enters the state whose name hashes to the id at once, unlike Unity, where a trigger is a
        /// parameter that the controller's transitions consume on a later update.
        /// </summary>
        public void SetTrigger(int id)
        {
            int index = controller ? controller.states.FindIndex(s => StringToHash(s.name) == id) : -1;
            if (index >= 0)
                Enter(index);
        }

        /// <summary>
        /// Empty here because SetTrigger acts at once and leaves nothing pending, unlike Unity,
        /// where this clears a trigger that is still set.
        /// </summary>
        public void ResetTrigger(int id)
        {
        }

        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(int id) => bools.TryGetValue(id, out var value) && value;

        /// <summary>
        /// Ignores the layer argument, unlike Unity, which reads the state of the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo { stateName = Current() >= 0 ? controller.states[state].name : null };

        private int Current()
        {
            if (state < 0 && controller && controller.states.Count > 0)
                Enter(0);
            return state;
        }

        private void Enter(int index)
        {
            state = index;
            entries++;
            stateTime = 0f;
            nextEvent = 0;
        }

        internal void Advance(float deltaTime)
        {
            if (Current() < 0)
                return;
            int entry = entries;
            var (_, length, events) = controller.states[state];
            stateTime += deltaTime * speed;
            while (nextEvent < events.Length && events[nextEvent].time <= stateTime)
            {
                Engine.SendToObject(gameObject, events[nextEvent++].method);
                if (entry != entries)
                    return;
            }
            if (length > 0f && stateTime >= length)
                Enter(0);
        }
    }
}
