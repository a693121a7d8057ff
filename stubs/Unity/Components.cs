// Stand-in for the Unity engine: the rendering, audio, animation and physics components. They hold
// their settings and draw, play and simulate nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public Material material { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
            }
        }
    }

    // No animations are played: parameters are kept. A trigger whose saved clip holds an animation
    // event raises it on the object once the trigger is set.
    public sealed class Animator : Behaviour
    {
        // The saved clips' animation events, which the scene builder names: trigger -> method.
        public readonly Dictionary<string, string> ClipEvents = new Dictionary<string, string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name)
        {
            if (ClipEvents.TryGetValue(name, out string method))
            {
                gameObject.SendMessage(method);
            }
        }

        public void SetBool(string name, bool value)
        {
        }

        public void SetInteger(string name, int value)
        {
        }

        public void Update(float deltaTime)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }
    }

    public struct AnimatorStateInfo
    {
    }

    public sealed class ParticleSystem : Component
    {
        public int particleCount
        {
            get { return 0; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
    }
}
