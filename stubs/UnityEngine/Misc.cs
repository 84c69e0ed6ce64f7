// Stand-in for UnityEngine assets and renderers (Sprite, Texture, Material, Shader, AudioClip, TextAsset, Renderer family), AudioSource (AudioModule), UnityEngine.Audio, UnityEngine.Rendering(.Universal) volumes, and the imported-but-unused Unity namespaces.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public sealed class Sprite : Object
    {
        Sprite() { }
    }

    public sealed class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// Unity returns null when no shader has that name, but this stub always returns a new
        /// Shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
        }
        public Shader shader { get; set; }
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int frequency { get; private set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Renderer : Component
    {
        Material instanceMaterial;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get; set; }
        public Material material
        {
            get
            {
                if (instanceMaterial is null)
                {
                    // Unity also makes the new instance the renderer's sharedMaterial from then
                    // on, while this stub leaves sharedMaterial pointing at the original.
                    instanceMaterial = sharedMaterial is null ? new Material((Shader)null) : new Material(sharedMaterial);
                    instanceMaterial.name = (sharedMaterial is null ? "Default-Material" : sharedMaterial.name) + " (Instance)";
                }
                return instanceMaterial;
            }
            set { instanceMaterial = value; sharedMaterial = value; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startedAt, oneShotUntil;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => (playing && !(clip is null) && Time.unscaledTime - startedAt < clip.length) || Time.unscaledTime < oneShotUntil;

        public void Play() { playing = true; startedAt = Time.unscaledTime; }
        public void Stop() { playing = false; oneShotUntil = 0f; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip is null) return;
            oneShotUntil = Math.Max(oneShotUntil, Time.unscaledTime + clip.length);
        }
    }

    public sealed class GraphicsBuffer { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        AudioMixer() { }
        /// <summary>
        /// Unity's SetFloat returns false for a name that is not an exposed parameter of the mixer.
        /// This stub stores any name and always returns true, and GetFloat fails only for names
        /// never set.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        AudioMixerGroup() { }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        protected T m_Value;
        public VolumeParameter(T value) { m_Value = value; }
        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min) : base(value) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Math.Max(value, min); }
    }

    public class VolumeComponent : ScriptableObject { }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        /// <summary>
        /// Unity's Add throws when the profile already holds a component of that type, while this
        /// stub appends a duplicate. TryGet then finds the first one.
        /// </summary>
        public T Add<T>() where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            c.name = typeof(T).Name;
            components.Add(c);
            return c;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : Behaviour
    {
        VolumeProfile instanceProfile;
        public VolumeProfile sharedProfile;
        public VolumeProfile profile
        {
            get
            {
                if (instanceProfile is null)
                {
                    instanceProfile = sharedProfile is null ? ScriptableObject.CreateInstance<VolumeProfile>() : Instantiate(sharedProfile);
                    foreach (var c in instanceProfile.components.ToArray())
                        instanceProfile.components[instanceProfile.components.IndexOf(c)] = Instantiate(c);
                }
                return instanceProfile;
            }
            set => instanceProfile = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
    }
}

namespace UnityEngine.U2D { public class SpriteAtlas : Object { } }
namespace UnityEngine.Localization { public class LocalizedString { } }
namespace UnityEngine.Localization.Settings { public class LocalizationSettings { } }
namespace UnityEngine.ResourceManagement.AsyncOperations { public enum AsyncOperationStatus { None, Succeeded, Failed } }
namespace UnityEngine.Playables { public class PlayableDirector : Behaviour { } }
namespace UnityEngine.Profiling { public static class Profiler { } }
namespace UnityEngine.Assertions { public static class Assert { } }
namespace UnityEngine.SocialPlatforms { public interface ISocialPlatform { } }
namespace UnityEditor { public static class AssetDatabase { } }
