/*
 * Holds a float and mirrors each assignment into a UI Image as fillAmount = value / maxValue, so
 * 30 of 100 fills 0.3.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


[Serializable]
public class FillableVar
{
    [SerializeField] private Image fillImage;

    public float maxValue;
    
    private float _value;
    
    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            if (fillImage != null)
            {
                fillImage.fillAmount = _value / maxValue;
            }
        }
    }
    
    public FillableVar(){}
    
    /// <summary>
    /// Sets the backing field directly, so no image is updated until Value is next assigned.
    /// </summary>
    public FillableVar(float maxValue, float value)
    {
        this.maxValue = maxValue;
        _value = value;
    }
}
