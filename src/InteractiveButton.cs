using UnityEngine;

/// <summary>
/// Кнопка генератора, цвет лампочки которой отражает состояние генератора.
/// </summary>
public class InteractiveButton : Interactable
{
    [Header("Лампочка")]
    [SerializeField] private Renderer lampRenderer;
    [SerializeField] private Material darkMaterial;
    [SerializeField] private Material brightMaterial;
    [SerializeField] private bool isLit;

    public bool IsLit => isLit;

    private void Awake()
    {
        // Buttons are fixed in place and cannot be picked up.
        canPickup = false;
        SetLit(isLit);
    }

    /// <summary>
    /// Переключает лампочку кнопки, сохраняя состояние в инспекторе.
    /// </summary>
    public void SetLit(bool value)
    {
        // The state is stored even without a renderer, so IsLit always reflects the last SetLit
        // call.
        isLit = value;

        if (lampRenderer != null)
            lampRenderer.sharedMaterial = isLit ? brightMaterial : darkMaterial;
    }


    public override void E() { }
    public override void LMB() { }

    public override void FakeUpdate()
    {
        
    }
}
