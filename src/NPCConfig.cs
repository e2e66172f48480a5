using System;
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

/// <summary>
/// A config for Npc.
/// </summary>
public class NPCConfig : MaxedProbabilityConfig
{
    #region Serializable members
    /// <summary>
    /// Npc type defined in Enum.
    /// </summary>
    /// The Npc type.
    [XmlAttribute("NPCType")]
    public NPCTypeEnum NPCType { get; protected set; }

    /// <summary>
    /// The dialogs of the NPC.
    /// <para />
    /// Not all dialogs need to be defined. The following dialogs have fixed names that can be used :<para />
    /// - BeginInteraction : dialog runs automatically when the player starts an interaction<para />
    /// - EndInteraction : dialog runs automatically when the interaction ends<para />
    /// </summary>
    /// The collection of dialog configuration elements.
    [XmlArray("Dialogs")]
    [XmlArrayItem(Type = typeof(DialogConfig), ElementName = "Dialog")]
    public DialogConfig[] Dialogs { get; set; }

    [XmlAttribute("AttackType")]
    public string AttackType { get; private set; }
    #endregion

    #region Constants
    /// <summary>
    /// The name of the introduction dialog.
    /// </summary>
    public static StaticString NPCDialog_BeginInteraction = "BeginInteraction";

    /// <summary>
    /// The name of the conclusion dialog.
    /// </summary>
    public static StaticString NPCDialog_EndInteraction = "EndInteraction";
    #endregion

    /// <summary>
    /// Linear search by name that returns the first match, or null. Dialogs must be non-null here.
    /// Duplicate names hide every dialog after the first.
    /// </summary>
    public DialogConfig GetDialogByName(StaticString dialogName)
    {
        for (int index = 0; index < this.Dialogs.Length; ++index)
        {
            if (this.Dialogs[index].Name == dialogName)
            {
                return this.Dialogs[index];
            }
        }
        return null;
    }

    #region NPCPrefabLinking
    /// <summary>
    /// Marked Serializable so Unity can store lists of type-to-prefab pairs in serialized fields.
    /// </summary>
    [System.Serializable]
    public struct NPCConfigPrefab
    {
        public NPCTypeEnum Type;
        public GameObject Prefab;
    }
    #endregion
}
