/*
 * Holds one generator's run state. TryActivate switches it from inactive to active once, refreshes
 * the green and red button lamps and hints, and starts the activation animation or sets the glow
 * directly. It then raises the static Activated event followed by onActivated. The fence color is
 * recomputed every LateUpdate from fenceGlow, which the Animator may animate, by blending two
 * reference materials into a property block.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class Generator : MonoBehaviour
{
    private static readonly int ActivatedId = Animator.StringToHash("Activated");
    private static readonly int BaseColorId =
        Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColorId =
        Shader.PropertyToID("_EmissionColor");

    [SerializeField] private Animator activationAnimator;

    [SerializeField] private Renderer fenceRenderer;
    [SerializeField] private Material fenceDarkMaterial;
    [SerializeField] private Material fenceBrightMaterial;
    [SerializeField] private InteractiveButton greenButton;
    [SerializeField] private InteractiveButton redButton;

    /// <summary>
    /// Blend factor between the dark (0) and bright (1) fence colors; written by the Animator or by
    /// TryActivate.
    /// </summary>
    [SerializeField, Range(0f, 1f)]
    private float fenceGlow;
    public UnityEvent onActivated = new UnityEvent();

    /// <summary>
    /// Per-renderer overrides, so the fence's material assets are not edited.
    /// </summary>
    private MaterialPropertyBlock fenceProperties;

    public bool IsActive { get; private set; }

    public static event Action<Generator> Activated;

    // Domain reload/Enter Play Mode disables its static-event reset.
    [RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetEvents () => Activated = null;

    private void Awake()
    {
        // The generator always starts dark; the serialized value is overwritten at load.
        fenceGlow = 0f;
        UpdateIndicators();
        ApplyFenceGlow();
    }

    private void OnEnable()
    {
        // После повторного включения аниматор получает текущее состояние генератора.
        if (activationAnimator != null)
            activationAnimator.SetBool(ActivatedId, IsActive);
    }

    private void LateUpdate()
    {
        // Аниматор меняет fenceGlow, поэтому цвет применяется после анимации.
        ApplyFenceGlow();
    }

    /// <summary>
    /// Переводит State из Inactive в Active ровно однократно.
    /// </summary>
    internal bool TryActivate()
    {
        // Refuses a repeat activation and activation while disabled. Returning false lets callers
        // such as the fuel trigger keep the fuel.
        if (IsActive || !isActiveAndEnabled) return false;

        IsActive = true;
        UpdateIndicators();

        // Прямое значение обрабатывается только для генератора без Animator-а.
        if (activationAnimator != null)
            activationAnimator.SetBool(ActivatedId, true);
        else
            fenceGlow = 1f;

        Activated?.Invoke(this);
        onActivated.Invoke();
        return true;
    }

    private void UpdateIndicators()
    {
        if (greenButton != null)
        {
            greenButton.SetLit(IsActive);
            greenButton.firstHintText = IsActive
                ? "Генератор работает"
                : "Генератору нужно топливо";
        }

        if (redButton != null)
        {
            redButton.SetLit(!IsActive);
            redButton.firstHintText = IsActive
                ? "Генератор работает. Отключение невозможно"
                : "Опустите топливо в приемник";
        }
    }

    private void ApplyFenceGlow()
    {
        if (fenceRenderer == null ||
            fenceDarkMaterial == null ||
            fenceBrightMaterial == null) return;

        fenceProperties ??= new MaterialPropertyBlock();
        fenceRenderer.GetPropertyBlock(fenceProperties, 0);
        // Example: fenceGlow 0.5 gives the color halfway between the dark and bright base colors;
        // the emission color blends the same way.
        fenceProperties.SetColor(BaseColorId, Color.Lerp(
            fenceDarkMaterial.GetColor(BaseColorId),
            fenceBrightMaterial.GetColor(BaseColorId),
            fenceGlow));
        fenceProperties.SetColor(EmissionColorId, Color.Lerp(
            fenceDarkMaterial.GetColor(EmissionColorId),
            fenceBrightMaterial.GetColor(EmissionColorId),
            fenceGlow));
        fenceRenderer.SetPropertyBlock(fenceProperties, 0);
    }
}
