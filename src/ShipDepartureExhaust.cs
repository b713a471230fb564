/*
 * Builds and runs the exhaust effect for a two-engine ship. The constructor makes a soft round
 * sprite texture and two materials from one shader. It then gives each engine a plasma jet and an
 * ion wake particle system and starts them at low idle power. SetPower retunes speed, lifetime,
 * emission and trails while the effect runs, StopEmitting lets live particles fade out, and
 * Dispose destroys the created objects, materials and texture. If the shader fails to load, both
 * lists stay empty and the materials stay null, so the other methods do nothing.
 */
using UnityEngine;
using UnityEngine.Rendering;

public sealed class ShipDepartureExhaust : System.IDisposable
{
    readonly Texture2D texture;
    readonly Material material;
    readonly Material ribbonMaterial;
    /// <summary>
    /// Jets and wakes are added in pairs, so the same index in both lists belongs to the same
    /// engine.
    /// </summary>
    readonly System.Collections.Generic.List<ParticleSystem> jets = new System.Collections.Generic.List<ParticleSystem>();
    readonly System.Collections.Generic.List<ParticleSystem> wakes = new System.Collections.Generic.List<ParticleSystem>();

    public ShipDepartureExhaust(Transform engine1, Transform engine2, Vector3 forward)
    {
        var shader = Resources.Load<Shader>("shaders/ShipExhaust");
        if (shader == null) { Debug.LogWarning("Ship exhaust shader shaders/ShipExhaust is missing."); return; }
        texture = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = "Ion exhaust" };
        texture.wrapMode = TextureWrapMode.Clamp;
        // Radial falloff with r = 1 at the edge midpoints: r = 0 gives alpha 1, r = 0.5 gives
        // exp(-1.25) ≈ 0.29, and r = 0.9 gives about 0.017 × 0.5 ≈ 0.009. The clamp term forces
        // alpha to 0 from r = 1 outward, so the corners are fully transparent.
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++) {
                var p = new Vector2(x / 63f, y / 63f) - Vector2.one * 0.5f;
                float r = p.magnitude * 2f;
                float a = Mathf.Exp(-r * r * 5f) * Mathf.Clamp01((1f - r) * 5f);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        // Builds no mipmaps and drops the CPU-side pixel copy, so SetPixel cannot be used on this
        // texture afterwards.
        texture.Apply(false, true);
        material = new Material(shader) { name = "Ship plasma exhaust", mainTexture = texture };
        ribbonMaterial = new Material(shader) { name = "Ship ion ribbon", mainTexture = texture };
        foreach (var engine in new[] { engine1, engine2 }) {
            jets.Add(CreateParticles(engine, forward, true));
            wakes.Add(CreateParticles(engine, forward, false));
        }
        // Sets the idle values before Play, so the first particles already use the power-dependent
        // settings.
        SetPower(0.15f, false);
        foreach (var system in jets) system.Play();
        foreach (var system in wakes) system.Play();
    }

    ParticleSystem CreateParticles(Transform engine, Vector3 forward, bool jet)
    {
        var go = new GameObject(jet ? "Departure plasma jet" : "Departure ion wake");
        go.transform.SetParent(engine, false);
        // A particle cone emits along its local +Z, so facing -forward sends the exhaust out
        // behind the ship.
        go.transform.rotation = Quaternion.LookRotation(-forward, Vector3.up);
        var system = go.AddComponent<ParticleSystem>();
        // A new system may start playing as soon as it is added; stopping and clearing it here
        // means it is configured while idle and starts only from the constructor's Play calls.
        system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = system.main;
        main.playOnAwake = false;
        main.loop = true;
        // Unscaled time keeps the exhaust animating while Time.timeScale is 0.
        main.useUnscaledTime = true;
        // Jet particles move with the engine, while wake particles stay where they were emitted,
        // so a moving ship leaves a trail behind it.
        main.simulationSpace = jet ? ParticleSystemSimulationSpace.Local : ParticleSystemSimulationSpace.World;
        main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
        main.maxParticles = jet ? 600 : 2500;
        main.startSize = new ParticleSystem.MinMaxCurve(jet ? 0.30f : 0.40f, jet ? 0.48f : 0.65f);
        main.startColor = Color.white;
        var shape = system.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = jet ? 3f : 5f;
        shape.radius = jet ? 0.22f : 0.28f;
        var size = system.sizeOverLifetime;
        size.enabled = true;
        size.size = new ParticleSystem.MinMaxCurve(1f, jet
            ? new AnimationCurve(new Keyframe(0, 0.7f), new Keyframe(0.15f, 1f), new Keyframe(1, 0f))
            : AnimationCurve.Linear(0, 0.65f, 1, 2.2f));
        var color = system.colorOverLifetime;
        color.enabled = true;
        Gradient g = new Gradient();
        g.SetKeys(new GradientColorKey[] {
            new GradientColorKey(jet ? new Color(3f, 3.8f, 4.5f) : new Color(0.65f, 1.3f, 2f), 0f),
            new GradientColorKey(new Color(0.15f, 0.65f, 1.8f), 0.45f),
            new GradientColorKey(new Color(0.1f, 0.25f, 0.8f), 1f)
        }, new GradientAlphaKey[] {
            new GradientAlphaKey(0, 0), new GradientAlphaKey(0.9f, 0.06f),
            new GradientAlphaKey(0.5f, 0.45f), new GradientAlphaKey(0, 1)
        });
        color.color = g;
        var renderer = system.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = material;
        renderer.renderMode = jet ? ParticleSystemRenderMode.Stretch : ParticleSystemRenderMode.Billboard;
        renderer.lengthScale = 1.5f;
        // Stretched jets get longer with speed. At full power a 48 m/s particle adds 48 × 0.12 =
        // 5.76 to its length on top of the 1.5 length scale.
        renderer.velocityScale = jet ? 0.12f : 0f;
        renderer.maxParticleSize = 0.25f;
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        if (!jet) {
            var noise = system.noise;
            noise.enabled = true;
            noise.strength = 0.04f;
            noise.frequency = 0.3f;
            noise.scrollSpeed = 0.4f;
            noise.quality = ParticleSystemNoiseQuality.Low;
            var trails = system.trails;
            trails.mode = ParticleSystemTrailMode.Ribbon;
            // A single ribbon joins all wake particles into one strip instead of drawing a trail
            // per particle. Trails are switched on only by SetPower when flying.
            trails.ribbonCount = 1;
            trails.worldSpace = true;
            trails.dieWithParticles = true;
            trails.sizeAffectsWidth = false;
            trails.minVertexDistance = 0.15f;
            trails.widthOverTrail = new ParticleSystem.MinMaxCurve(0.85f, AnimationCurve.Linear(0, 0, 1, 1));
            trails.inheritParticleColor = true;
            renderer.trailMaterial = ribbonMaterial;
        }
        return system;
    }

    /// <summary>
    /// Lerp clamps power to 0..1. For example, the idle power 0.15 gives jet speeds of 11.3–17.4, a
    /// lifetime of about 0.097 s and 148 particles/s. Wakes use power only when not flying, giving
    /// 13.75/s at 0.15. When flying they ignore power and emit 60/s plus 4 per unit travelled, live
    /// 2.6 s and draw trails.
    /// </summary>
    public void SetPower(float power, bool flying)
    {
        foreach (var system in jets)
        {
            var main = system.main;
            main.startSpeed = new ParticleSystem.MinMaxCurve(Mathf.Lerp(8f, 30f, power), Mathf.Lerp(12f, 48f, power));
            main.startLifetime = Mathf.Lerp(0.08f, 0.19f, power);
            var emission = system.emission;
            emission.rateOverTime = Mathf.Lerp(100f, 420f, power);
        }
        foreach (var system in wakes)
        {
            var main = system.main;
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.15f, 0.45f);
            main.startLifetime = flying ? 2.6f : 0.5f;
            var emission = system.emission;
            emission.rateOverTime = flying ? 60f : Mathf.Lerp(10f, 35f, power);
            emission.rateOverDistance = flying ? 4f : 0f;
            var trails = system.trails;
            trails.enabled = flying;
        }
    }

    public void StopEmitting()
    {
        // Only emission stops, so particles already out finish their lifetime.
        foreach (var system in jets) system.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        foreach (var system in wakes) system.Stop(false, ParticleSystemStopBehavior.StopEmitting);
    }

    public void Dispose()
    {
        // Unity's null check skips systems whose objects are already gone, for example when they
        // were destroyed along with the engine.
        foreach (var system in jets) if (system != null) Object.Destroy(system.gameObject);
        foreach (var system in wakes) if (system != null) Object.Destroy(system.gameObject);
        jets.Clear();
        wakes.Clear();
        // These objects were created in code and are not destroyed with the GameObjects, so they
        // are released here.
        if (material != null) Object.Destroy(material);
        if (ribbonMaterial != null) Object.Destroy(ribbonMaterial);
        if (texture != null) Object.Destroy(texture);
    }
}
