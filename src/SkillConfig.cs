/*
 * Describes one skill read from XML: whether it is active, its duration and cooldown, effect and
 * sound paths, and damage values. Init derives a base name and a level from the skill's name.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class SkillConfig : IDatatableElement
{
    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }

    [XmlAttribute("IsActive")]
    public bool IsActive { get; private set; }

    [XmlAttribute("Duration")]
    public float Duration { get; private set; }

    [XmlAttribute("DeactivateOnNewTurn")]
    public bool DeactivateOnNewTurn { get; private set; }

    [XmlAttribute("CooldownTurnsCount")]
    public int CooldownTurnsCount { get; private set; }

    [XmlAttribute("OwnerVFXPath")]
    public string OwnerVFXPath { get; private set; }

    [XmlAttribute("TargetVFXPath")]
    public string TargetVFXPath { get; private set; }

    [XmlAttribute("OwnerSFXPath")]
    public string OwnerSFXPath { get; private set; }

    [XmlAttribute("TargetSFXPath")]
    public string TargetSFXPath { get; private set; }

    [XmlAttribute("DialogVFXPath")]
    public string DialogVFXPath { get; private set; }

    [XmlAttribute("Damages")]
    public float Damages { get; private set; }

    [XmlAttribute("DamagesRatio")]
    public float DamagesRatio { get; private set; }

    [XmlAttribute("DamagesMaxValue")]
    public float DamagesMaxValue { get; private set; }

    [XmlAttribute("DamagesTargetsPath")]
    public string DamagesTargetsPath { get; private set; }

    [XmlAttribute("AdditionalLocalizationKey")]
    public string AdditionalLocalizationKey { get; private set; }

    [XmlIgnore]
    public string BaseName { get; private set; }

    [XmlIgnore]
    public int Level { get; private set; }

    public void Init()
    {
        // Parsing happens once, since BaseName stays non-null afterwards and later calls do
        // nothing.
        if (this.BaseName == null)
        {
            string name = this.Name.ToString();
            int lvlStart = name.IndexOf("_LVL");
            // "Heal_LVL3" gives BaseName "Heal" and Level 3. Only the last character is parsed,
            // and a non-digit there leaves Level 0.
            if (lvlStart != -1)
            {
                this.BaseName = name.Substring(0, lvlStart);
                int lvl;
                int.TryParse(name[name.Length - 1].ToString(), out lvl);
                this.Level = lvl;
            }
            else
            {
                // A name without "_LVL" is its own base name at level 1.
                this.BaseName = name;
                this.Level = 1;
            }
        }
    }

    public SkillConfig()
    {
        // No damage cap applies unless the XML supplies DamagesMaxValue.
        this.DamagesMaxValue = float.PositiveInfinity;
    }
}
