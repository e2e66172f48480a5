/*
 * Shows a short-lived floating loot amount that follows a world object. Init writes the amount and
 * picks the icon and label color for food, industry, dust or science. It then binds the
 * screen-position sync to the given transform, starts the animations and schedules the object's
 * own destruction after autoDestroyDelay seconds.
 */
using System;
using Cyrotor;
using UnityEngine;

public class FIDSLootFeedbackItem : MonoBehaviour
{
    [SerializeField]
    private AgePrimitiveLabel amountLabel;
    
    [SerializeField]
    private AgePrimitiveImage icon;
    
    [SerializeField]
    private Color foodColor;
    
    [SerializeField]
    private Color industryColor;
    
    [SerializeField]
    private Color dustColor;
    
    [SerializeField]
    private Color scienceColor;
    
    [SerializeField]
    private Texture2D foodTexture;
    
    [SerializeField]
    private Texture2D industryTexture;
    
    [SerializeField]
    private Texture2D dustTexture;
    
    [SerializeField]
    private Texture2D scienceTexture;
    
    [SerializeField]
    private AgeTransform modifiersTfm;
    
    [SerializeField]
    private float autoDestroyDelay;
    
    public void Init(string amountStr, StaticString fidsType, Transform gameTfm)
    {
        this.amountLabel.Text = amountStr;
        // Any type other than these four leaves the icon and label color unchanged.
        if (fidsType == SimulationProperties.Food)
        {
            this.icon.Image = this.foodTexture;
            this.amountLabel.TintColor = this.foodColor;
        }
        else if (fidsType == SimulationProperties.Industry)
        {
            this.icon.Image = this.industryTexture;
            this.amountLabel.TintColor = this.industryColor;
        }
        else if (fidsType == SimulationProperties.Dust)
        {
            this.icon.Image = this.dustTexture;
            this.amountLabel.TintColor = this.dustColor;
        }
        else if (fidsType == SimulationProperties.Science)
        {
            this.icon.Image = this.scienceTexture;
            this.amountLabel.TintColor = this.scienceColor;
        }
        base.GetComponent<GameToScreenPositionSync>().GameEntityTfm = gameTfm;
        this.modifiersTfm.StartAllModifiers(true, false);
        UnityEngine.Object.Destroy(base.gameObject, this.autoDestroyDelay);
    }
    
    protected virtual void OnDestroy()
    {
        // Clears the tracked transform when the object is destroyed, whether by the scheduled
        // delay or earlier.
        base.GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;
    }
}
