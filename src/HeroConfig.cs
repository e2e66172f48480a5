using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class HeroConfig : IDatatableElement
{
    // The private game config manager, provides additional information (set internally) about heroes visibility/randomness
    private static PrivateGameConfigManager privateGameConfig;

    // XML Serialized commonns infos
    [XmlIgnore]
    public StaticString Name { get; private set; }
    [XmlAttribute(AttributeName = "Name")]
    public string XmlSerializableName
    {
        get
        {
            return Name;
        }
        set
        {
            Name = value;
        }
    }
    [XmlAttribute]
    public string SpriteAnimationsPath { get; private set; }
    [XmlAttribute("RecruitmentFoodCost")]
    public float RecruitmentFoodCost { get; private set; }

    [XmlIgnore]
    public AITargetType AITargetType { get; private set; }
    [XmlAttribute("AITargetType")]
    public string XmlSerializableAITargetType
    {
        get
        {
            return AITargetType.ToString();
        }
        set
        {
            AITargetType = value.ToEnum<AITargetType>();
        }
    }

    [XmlAttribute("AttackType")]
    public string AttackType { get; private set; }

    [XmlAttribute("Archetype")]
    public string Archetype { get; private set; }

    // Hero disposition for dialogs
    [XmlAttribute("Faction")]
    public HeroConfig.HeroFaction Faction { get; private set; }

    // Unlock system
    [XmlAttribute("UnlockLevelCount")]
    public int UnlockLevelCount { get; private set; }

    // Intro dialogs
    [XmlArray("IntroDialogs")]
    [XmlArrayItem(Type = typeof(DialogConfig), ElementName = "Dialog")]
    public DialogConfig[] IntroDialogs { get; set; }

    // EquipmentSlots
    [XmlArrayItem(Type = typeof(EquipmentSlotConfig), ElementName = "EquipmentSlot")]
    [XmlArray("EquipmentSlots")]
    public EquipmentSlotConfig[] EquipmentSlots { get; set; }

    // Local object
    private SimulationObject heroSimObj;
    private bool isSimObjCached = false;
    [XmlIgnore]
    public Dictionary<StaticString, int> SituationDialogCount { get; set; }

    private bool isInitialized;
    private bool isHidden;
    private float randomSelectionWeight = 1.0f;
    private bool isCommunityEventHero;
    private bool isCommunityEventActive;

    // --- Methods

    public SimulationObject GetHeroSimObj()
    {
        if (!isSimObjCached)
        {
            IDatabase<SimulationDescriptor> database = SimMonoBehaviour.GetSimDescDatabase();

            this.heroSimObj = new SimulationObject(this.Name);
            this.heroSimObj.AddDescriptor(database.GetValue("Hero"));
            this.heroSimObj.AddDescriptor(database.GetValue(this.Name));
            this.heroSimObj.Refresh();

            isSimObjCached = true;
        }
        return this.heroSimObj;
    }

    public float GetDamagesStat()
    {
        SimulationObject simObj = GetHeroSimObj();
        return simObj.GetPropertyValue(SimulationProperties.AttackPower) / simObj.GetPropertyValue(SimulationProperties.AttackCooldown);
    }
    public float GetLifeStat()
    {
        SimulationObject simObj = GetHeroSimObj();

        // This one is a bit of another kind: we know that (gifted hee hee(c)) players of Remnants like an indication on both life and defense
        // Though, to the player introspection, 'defense' is easily understood as 'how much life is protected from being eliminated'
        // Showing only the maximum life point is a too much simplistic way to represent how a hero is hard to kill is;
        // Showing raw defense is by nature false (because the defense is actually useful for a percentage of the value)
        return simObj.GetPropertyValue(SimulationProperties.MaxHealth) * (1 + (simObj.GetPropertyValue(SimulationProperties.Defense) / (simObj.GetPropertyValue(SimulationProperties.Defense) + 100)));
    }
    public float GetSpeedStat()
    {
        SimulationObject simObj = GetHeroSimObj();
        return simObj.GetPropertyValue(SimulationProperties.MoveSpeed);
    }
    public float GetWitStat()
    {
        SimulationObject simObj = GetHeroSimObj();
        return simObj.GetPropertyValue(SimulationProperties.Wit);
    }

    public bool IsHidden()
    {
        AssertIsInitialized();
        return this.isHidden;
    }

    public float GetRandomSelectionWeight()
    {
        AssertIsInitialized();
        return this.randomSelectionWeight;
    }

    public bool IsCommunityEventHero()
    {
        AssertIsInitialized();
        return this.isCommunityEventHero;
    }

    public bool IsCommunityEventActive()
    {
        AssertIsInitialized();
        return this.isCommunityEventActive;
    }

    private void AssertIsInitialized()
    {
        if (this.isInitialized == false)
        {
            this.Initialize();
        }
    }

    private void Initialize()
    {
        // Private presets loading
        if (privateGameConfig == null)
        {
            privateGameConfig = SingletonManager.Get<PrivateGameConfigManager>();
        }

        for (int i = 0; i < privateGameConfig.HiddenHeroes.Length; i++)
        {
            if (privateGameConfig.HiddenHeroes[i].HeroName == this.Name)
            {
                this.isHidden = true;
                this.randomSelectionWeight = privateGameConfig.HiddenHeroes[i].RandomSelectionWeight;
                break;
            }
        }

        for (int i = 0; i < privateGameConfig.CommunityEventHeroes.Length; i++)
        {
            if (privateGameConfig.CommunityEventHeroes[i].HeroName == this.Name)
            {
                isCommunityEventHero = true;
                isCommunityEventActive = true;
                break;
            }
        }

        this.isInitialized = true;
    }

    // --- types
    public enum HeroFaction
    {
        Other,
        Guard,
        Prisoner,
        Native
    }
}
