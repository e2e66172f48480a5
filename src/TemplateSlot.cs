/*
 * Adds mandatory and forbidden tags, their recursive variants and a probability to the type and
 * tags of TemplateCommon. Changing the slot's type resets its mandatory tags to the category
 * defaults from TemplateManager. The Is* queries classify the slot by the categories of those
 * mandatory tags.
 */
using UnityEngine;
using Cyrotor;

public class TemplateSlot : TemplateCommon
{
    [SerializeField]
    private TemplateTag[] mandatoryTags;
    public TemplateTag[] MandatoryTags { get { return mandatoryTags; } set { mandatoryTags = value; } }

    [SerializeField]
    private TemplateTag[] forbiddenTags;
    public TemplateTag[] ForbiddenTags { get { return forbiddenTags; } set { forbiddenTags = value; } }

    [SerializeField]
    private TemplateTag[] recursiveMandatoryTags;
    public TemplateTag[] RecursiveMandatoryTags { get { return recursiveMandatoryTags; } set { recursiveMandatoryTags = value; } }

    [SerializeField]
    private TemplateTag[] recursiveForbiddenTags;
    public TemplateTag[] RecursiveForbiddenTags { get { return recursiveForbiddenTags; } set { recursiveForbiddenTags = value; } }

    [SerializeField]
    private float probability = 1f;
    public float Probability { get { return probability; } }

    private bool? hasPassedProbabilityCheck;
    public bool HasPassedProbabilityCheck
    {
        get
        {
            // The roll happens once on first read and is cached, so later reads agree and a later
            // change to probability does not re-roll.
            if (hasPassedProbabilityCheck == null)
            {
                hasPassedProbabilityCheck = RandomGenerator.Value() <= this.Probability;
            }
            return hasPassedProbabilityCheck.Value;
        }
    }

    public override void ChangeType(string type)
    {
        base.ChangeType(type);

        // check for default tags
        TemplateManager templateManager = SingletonManager.Get<TemplateManager>();
        TemplateCategoryData templateTypeData = templateManager.GetTemplateCategoryDataForType(type);
        // This replaces any mandatory tags set before, including ones edited by hand, with the
        // category defaults for the new type.
        MandatoryTags = templateTypeData.SlotDefaultMandatoryTags;        
    }

    public bool IsRoom()
    {
        foreach (TemplateTag mandatoryTag in MandatoryTags)
        {
            if (mandatoryTag.Category == TemplateTagCategory.Room)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsRoomOrRoomPack()
    {
        foreach (TemplateTag mandatoryTag in MandatoryTags)
        {
            switch (mandatoryTag.Category)
            {
                case TemplateTagCategory.Room:
                case TemplateTagCategory.RoomPack:
                    return true;
            }
        }
        return false;
    }

    public bool IsRoomPack()
    {
        foreach (TemplateTag mandatoryTag in MandatoryTags)
        {
            if (mandatoryTag.Category == TemplateTagCategory.RoomPack)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsStartRoomSlot()
    {
        // Only the first Room or RoomPack tag decides: with [Room "Corridor", Room "StartRoomA"]
        // the result is false.
        foreach (TemplateTag mandatoryTag in MandatoryTags)
        {
            switch (mandatoryTag.Category)
            {
                case TemplateTagCategory.Room:
                case TemplateTagCategory.RoomPack:
                    return mandatoryTag.Value.StartsWith("StartRoom");
            }
        }
        return false;
    }
}
