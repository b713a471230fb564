/*
 * Base behaviour for objects the player can look at, use and carry. A PlayerInteractor reports
 * gaze through LookStart, LookEnd and SetInReach and forwards input to E, RMB, LMB and LMBRelease.
 * Update fades a floating hint and a mesh outline toward those states and then calls the
 * subclass's FakeUpdate. While the object is held, FixedUpdate steers its Rigidbody toward a point
 * in front of the interactor's ray origin with clamped forces. The hint and outline are built
 * lazily the first time they become visible and are reused afterwards.
 */
using UnityEngine;

public abstract class Interactable : MonoBehaviour
{
    [Header("Подсказка")]
    public bool showHint = true;
    [TextArea(1, 3)]
    public string firstHintText = "1st";
    public string secondHintText = "2nd";

    public float hintHeight = 0.3f;

    public float hintTextSize = 0.03f;

    public float hintMaxPitch = 30f;

    /// <summary>
    /// Alpha change per second; at 6, a full fade takes about 0.17 s.
    /// </summary>
    public float hintFadeSpeed = 6f;

    public GameObject hintPrefab;

    /// <summary>
    /// Fade target for the hint and outline when the object is looked at but out of reach; in reach
    /// the target is 1.
    /// </summary>
    [Range(0f, 1f)]
    public float outOfReachAlpha = 0.35f;

    [Header("Обводка")]
    public bool showOutline = true;
    public Color outlineColor = new Color(1f, 1f, 1f, 0.8f);
    public float outlineWidth = 0.015f;

    /// <summary>
    /// Assigned only by LookStart and never cleared, so a hold keeps following the last looker
    /// after the gaze moves away.
    /// </summary>
    PlayerInteractor interactor;
    Rigidbody rb;
    Collider[] ownColliders;

    bool looked;
    public bool IsHeld { get; private set; }
    public bool InReach { get; private set; }

    float holdDistance;
    RigidbodyInterpolation savedInterpolation;

    // ---- fade-in / fade-out подсказка ----
    GameObject hint;
    float hintAlpha;
    /// <summary>
    /// Last horizontal facing of the hint, kept while the viewer is straight above or below it.
    /// </summary>
    float hintYaw;
    CanvasGroup[] hintGroups;
    SpriteRenderer[] hintSprites;
    Color[] hintSpriteColors;
    TextMesh[] hintTexts;
    Color[] hintTextColors;

    // ---- обводка ----
    Material outlineMaterial;
    Renderer[] outlineRenderers;
    float outlineAlpha;
    bool outlineVisible;

    [Header("Gjlyznbt yf krv")]
    public bool canPickup = true;
    public float minHoldDistance = 1f;
    public float maxHoldDistance = 3f;
    public float holdStiffness = 10f;
    public float maxHoldSpeed = 10f;
    public float maxHoldForce = 500f;
    public float angularDamping = 8f;

    /// <summary>
    /// Input hooks; by default, pressing and releasing the left button start and end carrying.
    /// </summary>
    public virtual void E() { }
    public virtual void RMB() { }
    public virtual void LMB() { BeginHold(); }
    public virtual void LMBRelease() { EndHold(); }
    /// <summary>
    /// Called every Update, after the hint and outline are refreshed.
    /// </summary>
    public abstract void FakeUpdate();

    // Переопределяемые события: вызываются при начале и окончании наведения
    // взгляда на этот предмет, чтобы объект мог на них реагировать
    protected virtual void OnLookStart() { }
    protected virtual void OnLookEnd() { }

    protected virtual string GetHintText()
    {
        // The second line is shown only when pickup is allowed and the line has text.
        if (!canPickup || string.IsNullOrEmpty(secondHintText)) return firstHintText;
        return firstHintText + "\n" + secondHintText;
    }

    public void LookStart(PlayerInteractor who)
    {
        interactor = who;
        looked = true;
        OnLookStart();
    }

    public void LookEnd()
    {
        looked = false;
        OnLookEnd();
    }

    public void SetInReach(bool value) => InReach = value;

    public void Update()
    {
        // The hint and outline fade out while the object is carried.
        bool wanted = looked && !IsHeld;
        float target = InReach ? 1f : outOfReachAlpha;

        float speed = hintFadeSpeed * Time.deltaTime;
        // Both alphas move linearly toward their target; clearing showHint or showOutline forces
        // that target to zero.
        hintAlpha = Mathf.MoveTowards(hintAlpha, showHint && wanted ? target : 0f, speed);
        outlineAlpha = Mathf.MoveTowards(outlineAlpha, showOutline && wanted ? target : 0f, speed);

        UpdateHint();
        UpdateOutline();
        FakeUpdate();
    }

    protected virtual void FixedUpdate()
    {
        if (!IsHeld) return;

        // Losing the body or the interactor during a hold releases the object.
        if (rb == null || interactor == null)
        {
            EndHold();
            return;
        }

        Transform cam = interactor.RayOrigin;
        Vector3 target = cam.position + cam.forward * holdDistance;

        Vector3 com = rb.worldCenterOfMass;
        // Desired velocity is the owner's velocity plus a pull toward the target: 0.5 m off with
        // stiffness 10 asks for 5 m/s, capped at maxHoldSpeed.
        Vector3 desiredVelocity = interactor.OwnerVelocity
            + Vector3.ClampMagnitude((target - com) * holdStiffness, maxHoldSpeed);

        // The velocity gap times stiffness is used as the wanted acceleration.
        Vector3 velocityError = (desiredVelocity - CurrentVelocity()) * holdStiffness;

        Vector3 gravityAccel = rb.useGravity ? Physics.gravity : Vector3.zero;
        // Subtracting gravity adds an upward 9.81 m/s² term for gravity-driven bodies; because the
        // force is capped, the default 500 N supports about 51 kg against gravity alone.
        Vector3 force = Vector3.ClampMagnitude(rb.mass * (velocityError - gravityAccel), maxHoldForce);

        rb.AddForce(force);

        // With 8 and a 0.02 s step, spin is scaled by 0.84 each physics step; the Min keeps the
        // factor from going negative.
        float damp = 1f - Mathf.Min(1f, angularDamping * Time.fixedDeltaTime);
        rb.angularVelocity *= damp;
    }

    protected virtual void OnDisable()
    {
        // Releases any hold and hides the visuals, so re-enabling starts fully faded out.
        EndHold();
        looked = false;
        hintAlpha = 0f;
        outlineAlpha = 0f;
        if (hint != null) hint.SetActive(false);
        if (outlineVisible) SetOutlineVisible(false);
    }

    protected virtual void OnDestroy()
    {
        // The hint is a separate root object and the outline material is a runtime instance, so
        // each is destroyed here explicitly.
        if (hint != null) Destroy(hint);
        if (outlineMaterial != null) Destroy(outlineMaterial);
    }

    Vector3 CurrentVelocity() => rb.velocity;

    protected void BeginHold()
    {
        if (!canPickup || IsHeld || interactor == null) return;

        // Searches this object and its parents; kinematic bodies are not carried.
        rb = GetComponentInParent<Rigidbody>();
        if (rb == null || rb.isKinematic) return;

        // The grab distance is clamped: grabbed 5 m away, the object is held at maxHoldDistance 3.
        holdDistance = Mathf.Clamp(
            Vector3.Distance(interactor.RayOrigin.position, rb.worldCenterOfMass),
            minHoldDistance, maxHoldDistance);

        // Interpolation smooths the motion between physics steps; EndHold restores the previous
        // mode.
        savedInterpolation = rb.interpolation;
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        // The carried object stops colliding with the owner's colliders until release.
        SetIgnoreOwner(true);
        IsHeld = true;

        ItemInteractionAudio itemAudio = GetComponent<ItemInteractionAudio>();
        if (itemAudio != null) itemAudio.PlayUse();
    }

    protected void EndHold()
    {
        // The guard makes repeated calls do nothing, for example LMBRelease after OnDisable has
        // already released.
        if (!IsHeld) return;

        IsHeld = false;

        if (rb != null)
            rb.interpolation = savedInterpolation;

        SetIgnoreOwner(false);
    }

    void SetIgnoreOwner(bool ignore)
    {
        if (rb == null || interactor == null) return;

        // Every object collider is paired with every owner collider; null entries are skipped.
        Collider[] objectColliders = rb.GetComponentsInChildren<Collider>();
        Collider[] ownerColliders = interactor.OwnerColliders;

        foreach (Collider col in objectColliders)
        {
            if (col == null) continue;
            foreach (Collider own in ownerColliders)
            {
                if (own == null) continue;
                Physics.IgnoreCollision(col, own, ignore);
            }
        }
    }

    // ------------------------------------------------------
    //  Плавающая плашка с подсказкой по взаимодействию
    // ------------------------------------------------------

    void UpdateHint()
    {
        // Below the threshold the hint is deactivated rather than destroyed, so the next fade-in
        // reuses it.
        if (hintAlpha <= 0.001f)
        {
            if (hint != null && hint.activeSelf) hint.SetActive(false);
            return;
        }

        if (hint == null) CreateHint();
        if (!hint.activeSelf) hint.SetActive(true);

        // Falls back to the main camera when no interactor has looked yet.
        Transform viewer = interactor != null ? interactor.RayOrigin : Camera.main.transform;
        Vector3 target = viewer.position;

        // рисуем над самой верхней точкой предмета
        Vector3 point = GetHintPoint();
        hint.transform.position = point;

        // горизонтальный поворот: при взгляде строго сверху/снизу сохраняется прежний
        Vector3 to = point - target;
        if (to.sqrMagnitude > 0.0001f)
        {
            // Yaw follows the direction from viewer to hint, so the hint's forward points away
            // from the viewer; yaw is left unchanged when the horizontal distance is near zero.
            if (to.x * to.x + to.z * to.z > 0.0001f)
                hintYaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;

            // вертикальный наклон: ограничить, чтобы при взгляде сверху/снизу не переворачивалось
            float pitch = -Mathf.Asin(Mathf.Clamp(to.y / to.magnitude, -1f, 1f)) * Mathf.Rad2Deg;
            // A hint 1 m below and 1 m ahead gives asin(-0.707), so pitch 45, which is clamped to
            // 30.
            pitch = Mathf.Clamp(pitch, -hintMaxPitch, hintMaxPitch);
            hint.transform.rotation = Quaternion.Euler(pitch, hintYaw, 0f);
        }

        // появление/исчезание: плавная кривая + лёгкое изменение размера
        float t = Mathf.SmoothStep(0f, 1f, hintAlpha);
        // Scale grows from 70% to 100% of the base scale as the eased alpha rises.
        hint.transform.localScale = hintBaseScale * Mathf.Lerp(0.7f, 1f, t);

        SetHintAlpha(t);

        // Стандартная подсказка из кода: текст можно менять и во время её работы
        if (hintPrefab == null && hintTexts.Length > 0)
        {
            // Only the code-built hint is refreshed, and only its first TextMesh, whenever
            // GetHintText returns different text.
            string text = GetHintText();
            if (hintTexts[0].text != text) hintTexts[0].text = text;
        }
    }

    // Верхняя точка самого предмета (по всем его коллайдерам) + отступ сверху,
    // независимо от позы игрока или его положения
    Vector3 GetHintPoint()
    {
        // Colliders are cached on first use; colliders added later are not included.
        if (ownColliders == null) ownColliders = GetComponentsInChildren<Collider>();
        if (ownColliders.Length == 0)
            return transform.position + Vector3.up * hintHeight;

        // The world-space bounds of all colliders are merged, and the hint sits above their top,
        // at the merged centre.
        Bounds bounds = ownColliders[0].bounds;
        for (int i = 1; i < ownColliders.Length; i++)
            bounds.Encapsulate(ownColliders[i].bounds);

        return new Vector3(bounds.center.x, bounds.max.y + hintHeight, bounds.center.z);
    }

    // Базовый масштаб плашки: масштаб префаба или сгенерированной подсказки
    Vector3 hintBaseScale = Vector3.one;

    void CreateHint()
    {
        // The hint is created without a parent, so it does not inherit the object's rotation or
        // scale.
        hint = hintPrefab != null ? Instantiate(hintPrefab) : BuildDefaultHint();
        hint.name = name + "_Hint";
        // Captured so that the fade scale multiplies the prefab's own scale.
        hintBaseScale = hint.transform.localScale;

        // Unity UI-канвас не даёт уменьшать прозрачность напрямую через цвет у Image/Text —
        // вешаем CanvasGroup, меняем у него alpha (и у всех дочерних элементов тоже)
        Canvas[] canvases = hint.GetComponentsInChildren<Canvas>(true);
        foreach (Canvas canvas in canvases)
        {
            if (canvas.GetComponent<CanvasGroup>() == null)
                canvas.gameObject.AddComponent<CanvasGroup>();
        }

        hintGroups = hint.GetComponentsInChildren<CanvasGroup>(true);
        hintSprites = hint.GetComponentsInChildren<SpriteRenderer>(true);
        hintTexts = hint.GetComponentsInChildren<TextMesh>(true);

        // Colours are stored once, so every later fade starts from the originals.
        hintSpriteColors = new Color[hintSprites.Length];
        for (int i = 0; i < hintSprites.Length; i++)
            hintSpriteColors[i] = hintSprites[i].color;

        hintTextColors = new Color[hintTexts.Length];
        for (int i = 0; i < hintTexts.Length; i++)
            hintTextColors[i] = hintTexts[i].color;
    }

    GameObject BuildDefaultHint()
    {
        GameObject go = new GameObject();

        TextMesh text = go.AddComponent<TextMesh>();
        // Uses the built-in legacy font; the font's material is assigned to the renderer so the
        // text draws.
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        go.GetComponent<MeshRenderer>().sharedMaterial = text.font.material;

        text.text = GetHintText();
        // Glyphs are rasterised at size 64 and shrunk by characterSize; the LowerCenter anchor
        // puts the text above the hint point.
        text.fontSize = 64;
        text.characterSize = hintTextSize;
        text.anchor = TextAnchor.LowerCenter;
        text.alignment = TextAlignment.Center;
        text.color = Color.white;

        return go;
    }

    void SetHintAlpha(float t)
    {
        // умножаем на уже исходные альфа-значения префаба, а не перезаписать их
        foreach (CanvasGroup group in hintGroups)
            group.alpha = t;

        // Sprites and TextMeshes get their original alpha times t, while canvas groups are set to
        // t.
        for (int i = 0; i < hintSprites.Length; i++)
        {
            Color c = hintSpriteColors[i];
            c.a *= t;
            hintSprites[i].color = c;
        }

        for (int i = 0; i < hintTexts.Length; i++)
        {
            Color c = hintTextColors[i];
            c.a *= t;
            hintTexts[i].color = c;
        }
    }

    // ------------------------------------------------------
    //  Обводка: расширенная копия меша, поэтому при наведении
    //  предмет обводится, а не замазывается
    // ------------------------------------------------------

    void UpdateOutline()
    {
        if (outlineAlpha <= 0.001f)
        {
            if (outlineVisible) SetOutlineVisible(false);
            return;
        }

        if (outlineRenderers == null) BuildOutline();
        // An empty list means no shader was found or no mesh qualified, and the outline then stays
        // off.
        if (outlineRenderers.Length == 0) return;
        if (!outlineVisible) SetOutlineVisible(true);

        Color c = outlineColor;
        c.a *= Mathf.SmoothStep(0f, 1f, outlineAlpha);
        // One shared material colours all outline copies at once.
        outlineMaterial.color = c;
    }

    void SetOutlineVisible(bool visible)
    {
        outlineVisible = visible;
        // Before the outline is built, only the flag changes.
        if (outlineRenderers == null) return;

        foreach (Renderer r in outlineRenderers)
            r.enabled = visible;
    }

    void BuildOutline()
    {
        System.Collections.Generic.List<Renderer> list = new System.Collections.Generic.List<Renderer>();

        Shader shader = Resources.Load<Shader>("InteractableOutline");
        // Looks in Resources first, then finds the shader by name; if neither is found, no outline
        // copies are made.
        if (shader == null) shader = Shader.Find("Hidden/InteractableOutline");

        if (shader != null)
        {
            outlineMaterial = new Material(shader);

            MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
            foreach (MeshFilter mf in meshFilters)
            {
                if (mf.sharedMesh == null) continue;
                MeshRenderer sourceRenderer = mf.GetComponent<MeshRenderer>();
                if (sourceRenderer == null) continue;

                // расширяем относительно центра меша в локальных координатах, а не его
                // детей/трансформа: так обводка не сдвигается и не меняет размер
                // при любых трансформах и поворотах иерархии
                Bounds b = mf.sharedMesh.bounds;
                Vector3 lossy = mf.transform.lossyScale;   // width world units -> local
                Vector3 scale = Vector3.one;
                Vector3 offset = Vector3.zero;
                for (int axis = 0; axis < 3; axis++)
                {
                    // Per axis, the scale adds outlineWidth in world units to the half-size: a 0.5
                    // m world half-extent with width 0.015 gives scale 1.03. The 0.001 floor
                    // avoids dividing by zero on flat meshes.
                    float extent = Mathf.Max(b.extents[axis] * Mathf.Abs(lossy[axis]), 0.001f);
                    scale[axis] = 1f + outlineWidth / extent;
                    // The offset keeps the mesh centre in place: a centre of 0.2 scaled by 1.03
                    // moves to 0.206, and an offset of -0.006 brings it back.
                    offset[axis] = b.center[axis] * (1f - scale[axis]);
                }

                GameObject go = new GameObject("Outline");
                // The copy uses the source's layer, so the same cameras draw it.
                go.layer = mf.gameObject.layer;
                go.transform.SetParent(mf.transform, false);
                go.transform.localPosition = offset;
                go.transform.localScale = scale;

                MeshFilter newMf = go.AddComponent<MeshFilter>();
                newMf.sharedMesh = mf.sharedMesh;

                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = outlineMaterial;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;

                // Starts hidden; SetOutlineVisible turns it on.
                mr.enabled = false;
                list.Add(mr);
            }
        }

        // Assigned even when empty, so the build runs only once.
        outlineRenderers = list.ToArray();
    }
}
