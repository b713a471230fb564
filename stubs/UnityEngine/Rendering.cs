// Stand-in for the Unity engine: rendering, particle and post-processing types; they hold values only.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal Shader() { }

        /// <summary>
        /// Always gives null here, even for a shader Unity would find, so passing its result to new
        /// Material throws ArgumentNullException.
        /// </summary>
        public static Shader Find(string name) => null;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
        }

        public Texture mainTexture { get; set; }
        public Color color { get => GetColor(Shader.PropertyToID("_Color")); set => SetColor(Shader.PropertyToID("_Color"), value); }

        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color value) ? value : default;
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color value) ? value : default;
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        /// <summary>
        /// These pixel writes and Apply do nothing here; in Unity they change the texture's pixels.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void SetPixels(Color[] colors) { }
        public void SetPixels32(Color32[] colors) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        readonly Dictionary<int, Dictionary<int, Color>> blocks = new Dictionary<int, Dictionary<int, Color>>();

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = filter.sharedMesh.bounds.min, max = filter.sharedMesh.bounds.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3(
                        (i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return world;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.colors.Clear();
            if (blocks.TryGetValue(materialIndex, out Dictionary<int, Color> stored))
                foreach (KeyValuePair<int, Color> pair in stored) properties.colors[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) =>
            blocks[materialIndex] = new Dictionary<int, Color>(properties.colors);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public Material trailMaterial { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.gameObject.CompareTag("MainCamera")) return camera;
                return null;
            }
        }
    }

    public enum LightType { Directional, Point }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogDensity { get; set; } = 0.01f;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Light sun { get; set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> parameters = new Dictionary<int, bool>();

        public void SetBool(int id, bool value) => parameters[id] = value;
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;

        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name) hash = unchecked((hash ^ c) * 16777619);
            return unchecked((int)hash);
        }
    }

    public enum TextAnchor { UpperLeft, LowerCenter }

    public enum TextAlignment { Left, Center }

    public class Font : Object
    {
        public Material material { get; set; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemSimulationSpace { Local, World }

    public enum ParticleSystemCullingMode { Automatic, AlwaysSimulate }

    public enum ParticleSystemShapeType { Sphere, Cone }

    public enum ParticleSystemNoiseQuality { Low, Medium, High }

    public enum ParticleSystemTrailMode { PerParticle, Ribbon }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        readonly Dictionary<string, Values> modules = new Dictionary<string, Values>();

        public bool isPlaying { get; private set; } = true;

        Values Module([CallerMemberName] string module = null) =>
            modules.TryGetValue(module, out Values values) ? values : modules[module] = new Values();

        public MainModule main => new MainModule(Module());
        public EmissionModule emission => new EmissionModule(Module());
        public ShapeModule shape => new ShapeModule(Module());
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(Module());
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(Module());
        public NoiseModule noise => new NoiseModule(Module());
        public TrailModule trails => new TrailModule(Module());
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(Module());
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(Module());

        public void Play()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true)) system.isPlaying = true;
        }

        /// <summary>
        /// stopBehavior is ignored here; in Unity, StopEmittingAndClear also removes the particles
        /// that are still alive.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = false;
            if (withChildren)
                foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true)) system.isPlaying = false;
        }

        internal sealed class Values
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            internal T Get<T>(T fallback, [CallerMemberName] string name = null) =>
                values.TryGetValue(name, out object value) ? (T)value : fallback;

            internal void Set<T>(T value, [CallerMemberName] string name = null) => values[name] = value;
        }

        public struct MinMaxCurve
        {
            internal float min, scalar;
            internal AnimationCurve curve;

            public MinMaxCurve(float min, float max)
            {
                this.min = min;
                scalar = max;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                min = 0f;
                scalar = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient
        {
            internal Color colorMin, colorMax;
            internal Gradient gradient;

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                colorMin = colorMax = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color, color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct MainModule
        {
            readonly Values values;
            internal MainModule(Values values) { this.values = values; }

            public bool playOnAwake { get => values.Get(true); set => values.Set(value); }
            public bool loop { get => values.Get(true); set => values.Set(value); }
            public bool useUnscaledTime { get => values.Get(false); set => values.Set(value); }
            public ParticleSystemSimulationSpace simulationSpace { get => values.Get(ParticleSystemSimulationSpace.Local); set => values.Set(value); }
            public ParticleSystemCullingMode cullingMode { get => values.Get(ParticleSystemCullingMode.Automatic); set => values.Set(value); }
            public int maxParticles { get => values.Get(1000); set => values.Set(value); }
            public MinMaxCurve startSize { get => values.Get<MinMaxCurve>(1f); set => values.Set(value); }
            public MinMaxCurve startSpeed { get => values.Get<MinMaxCurve>(5f); set => values.Set(value); }
            public MinMaxCurve startLifetime { get => values.Get<MinMaxCurve>(5f); set => values.Set(value); }
            public MinMaxCurve startRotation { get => values.Get<MinMaxCurve>(0f); set => values.Set(value); }
            public MinMaxGradient startColor { get => values.Get<MinMaxGradient>(Color.white); set => values.Set(value); }
        }

        public struct EmissionModule
        {
            readonly Values values;
            internal EmissionModule(Values values) { this.values = values; }

            public MinMaxCurve rateOverTime { get => values.Get<MinMaxCurve>(10f); set => values.Set(value); }
            public MinMaxCurve rateOverDistance { get => values.Get<MinMaxCurve>(0f); set => values.Set(value); }

            public float rateOverTimeMultiplier
            {
                get => rateOverTime.scalar;
                set
                {
                    MinMaxCurve rate = rateOverTime;
                    rate.scalar = value;
                    rateOverTime = rate;
                }
            }
        }

        public struct ShapeModule
        {
            readonly Values values;
            internal ShapeModule(Values values) { this.values = values; }

            public ParticleSystemShapeType shapeType { get => values.Get(ParticleSystemShapeType.Cone); set => values.Set(value); }
            public float angle { get => values.Get(25f); set => values.Set(value); }
            public float radius { get => values.Get(1f); set => values.Set(value); }
            public float radiusThickness { get => values.Get(1f); set => values.Set(value); }
        }

        public struct SizeOverLifetimeModule
        {
            readonly Values values;
            internal SizeOverLifetimeModule(Values values) { this.values = values; }

            public bool enabled { get => values.Get(false); set => values.Set(value); }
            public MinMaxCurve size { get => values.Get<MinMaxCurve>(1f); set => values.Set(value); }
        }

        public struct ColorOverLifetimeModule
        {
            readonly Values values;
            internal ColorOverLifetimeModule(Values values) { this.values = values; }

            public bool enabled { get => values.Get(false); set => values.Set(value); }
            public MinMaxGradient color { get => values.Get<MinMaxGradient>(Color.white); set => values.Set(value); }
        }

        public struct NoiseModule
        {
            readonly Values values;
            internal NoiseModule(Values values) { this.values = values; }

            public bool enabled { get => values.Get(false); set => values.Set(value); }
            public MinMaxCurve strength { get => values.Get<MinMaxCurve>(1f); set => values.Set(value); }
            public float frequency { get => values.Get(0.5f); set => values.Set(value); }
            public MinMaxCurve scrollSpeed { get => values.Get<MinMaxCurve>(0f); set => values.Set(value); }
            public bool damping { get => values.Get(true); set => values.Set(value); }
            public ParticleSystemNoiseQuality quality { get => values.Get(ParticleSystemNoiseQuality.High); set => values.Set(value); }
        }

        public struct TrailModule
        {
            readonly Values values;
            internal TrailModule(Values values) { this.values = values; }

            public bool enabled { get => values.Get(false); set => values.Set(value); }
            public ParticleSystemTrailMode mode { get => values.Get(ParticleSystemTrailMode.PerParticle); set => values.Set(value); }
            public int ribbonCount { get => values.Get(1); set => values.Set(value); }
            public bool worldSpace { get => values.Get(false); set => values.Set(value); }
            public bool dieWithParticles { get => values.Get(true); set => values.Set(value); }
            public bool sizeAffectsWidth { get => values.Get(true); set => values.Set(value); }
            public float minVertexDistance { get => values.Get(0.2f); set => values.Set(value); }
            public MinMaxCurve widthOverTrail { get => values.Get<MinMaxCurve>(1f); set => values.Set(value); }
            public bool inheritParticleColor { get => values.Get(true); set => values.Set(value); }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly Values values;
            internal VelocityOverLifetimeModule(Values values) { this.values = values; }

            public bool enabled { get => values.Get(false); set => values.Set(value); }
            public ParticleSystemSimulationSpace space { get => values.Get(ParticleSystemSimulationSpace.Local); set => values.Set(value); }
            public MinMaxCurve x { get => values.Get<MinMaxCurve>(0f); set => values.Set(value); }
            public MinMaxCurve y { get => values.Get<MinMaxCurve>(0f); set => values.Set(value); }
            public MinMaxCurve z { get => values.Get<MinMaxCurve>(0f); set => values.Set(value); }
            public MinMaxCurve speedModifier { get => values.Get<MinMaxCurve>(1f); set => values.Set(value); }
        }

        public struct RotationOverLifetimeModule
        {
            readonly Values values;
            internal RotationOverLifetimeModule(Values values) { this.values = values; }

            public bool enabled { get => values.Get(false); set => values.Set(value); }
            public MinMaxCurve z { get => values.Get<MinMaxCurve>(Mathf.PI / 4f); set => values.Set(value); }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public static class CoreUtils
    {
        public static void Destroy(Object obj) => Object.Destroy(obj);
    }

    public class Volume : Behaviour
    {
        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public VolumeProfile profile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// overrides is ignored here, and each call adds another component even if one of that type
        /// is present. Unity throws for a type already in the profile, and sets every parameter's
        /// override state from overrides.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public VolumeParameter(T value) { this.value = value; }

        public T value { get; set; }
        /// <summary>
        /// Only the value changes here because this stub keeps no override state; in Unity,
        /// Override also switches the parameter's override state on.
        /// </summary>
        public void Override(T x) => value = x;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption { On, UsePipelineSettings }

    public enum DepthOfFieldMode { Off, Gaussian }

    public class UniversalAdditionalCameraData : Component
    {
        public bool renderPostProcessing { get; set; }
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public LayerMask volumeLayerMask { get; set; } = 1;
    }

    public class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new VolumeParameter<float>(0f);
        public VolumeParameter<float> contrast = new VolumeParameter<float>(0f);
        public VolumeParameter<Color> colorFilter = new VolumeParameter<Color>(Color.white);
        public VolumeParameter<float> saturation = new VolumeParameter<float>(0f);
    }

    public class Vignette : VolumeComponent
    {
        public VolumeParameter<Color> color = new VolumeParameter<Color>(new Color(0f, 0f, 0f, 1f));
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public VolumeParameter<float> smoothness = new VolumeParameter<float>(0.2f);
    }

    public class DepthOfField : VolumeComponent
    {
        public VolumeParameter<DepthOfFieldMode> mode = new VolumeParameter<DepthOfFieldMode>(DepthOfFieldMode.Off);
        public VolumeParameter<float> gaussianStart = new VolumeParameter<float>(10f);
        public VolumeParameter<float> gaussianEnd = new VolumeParameter<float>(30f);
        public VolumeParameter<float> gaussianMaxRadius = new VolumeParameter<float>(1f);
    }

    public class ChromaticAberration : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
    }

    public class LensDistortion : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public VolumeParameter<float> scale = new VolumeParameter<float>(1f);
    }
}
