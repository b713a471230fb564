/*
 * Holds one oxygen tank as an interactable: other code drains it through Spend, reads or swaps its
 * contents through GetValue and SetValue, and FakeUpdate refreshes the look-at hint.
 */
using UnityEngine;

public class Ballon : Interactable
{
    [SerializeField] FillableVar oxygenLevel = new FillableVar(180, 180);
    
    void Awake()
    {
        ItemInteractionAudio.Ensure(this);
        AirborneStormWind.Ensure(this);
    }
    public void Start()
    {
        secondHintText = $"Поменять - [E]";
    }

    public void Spend(float price)
    {
        oxygenLevel.Value = Mathf.Max(oxygenLevel.Value - price, 0);
    }

    public bool IsEmpty()
    {
        return oxygenLevel.Value == 0;
    }

    public float GetValue()
    {
        return oxygenLevel.Value;
    }

    public void SetValue(float _value)
    {
        oxygenLevel.Value = _value;
    }

    public override void FakeUpdate()
    {
        // Dividing by 1.8 turns the default capacity of 180 into 100, so a full tank reads 100 and
        // 90 reads 50.
        firstHintText = $"O₂ - [{oxygenLevel.Value / 1.8f}%]";
    }
}
