using System;
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

/// <summary>
/// A config for Npc Merchant.
/// </summary>
public class NPCMerchantConfig : NPCConfig
{
    #region Serializable members
    /// <summary>
    /// The minimum number of generated items.
    /// </summary>
    /// The minimum number of generated items.
    [XmlAttribute("ItemsCountMin")]
    public int ItemsCountMin { get; private set; }

    /// <summary>
    /// The maximum number of generated items.
    /// </summary>
    /// The maximum number of generated items.
    [XmlAttribute("ItemsCountMax")]
    public int ItemsCountMax { get; private set; }

    /// <summary>
    /// The minimum level of generated items, relative to the dungeons power point level.
    /// </summary>
    /// The minimum items relative level.
    [XmlAttribute("ItemsRelativeLevelMin")]
    public int ItemsRelativeLevelMin { get; private set; }

    /// <summary>
    /// The maximum level of generated items, relative to the dungeons power point level.
    /// </summary>
    /// The maximum items relative level.
    [XmlAttribute("ItemsRelativeLevelMax")]
    public int ItemsRelativeLevelMax { get; private set; }

    /// <summary>
    /// If true, for this merchant, each item in stock can be bought only once (per dungeon).
    /// This does not restricts stock capacity or increases it.
    /// </summary>
    /// <returns><c>true</c> if is limited; otherwise, <c>false</c>.</returns>
    [XmlAttribute("IsLimited")]
    public bool IsLimited { get; private set; }

    /// <summary>
    /// If true, the NPC Merchant sells Gifts instead of actual Items.
    /// </summary>
    /// <returns><c>true</c> if sells gift items; otherwise, <c>false</c>.</returns>
    [XmlAttribute("SellsGiftItems")]
    public bool SellsGiftItems { get; private set; }

    /// <summary>
    /// The intro dialogs of the merchant, used when he appears on screen.
    /// </summary>
    /// The collection of dialog configuration elements.
    [XmlArray("IntroDialogs")]
    [XmlArrayItem(Type = typeof(DialogConfig), ElementName = "Dialog")]
    public DialogConfig[] IntroDialogs { get; set; }

    /// <summary>
    /// The constant items of this merchant.
    /// </summary>
    [XmlArray("ConstantItems")]
    [XmlArrayItem(Type = typeof(NPCMerchantItemData), ElementName = "Item")]
    public NPCMerchantItemData[] ConstantItems { get; set; }
    #endregion

    #region Constants
    /// <summary>
    /// The name of the merchant purchase initialization dialog.
    /// </summary>
    public static StaticString NPCDialog_Merchant_PurchaseIntroduction = "PurchaseIntroduction";

    /// <summary>
    /// The name of the merchant purchase item selected dialog.
    /// </summary>
    public static StaticString NPCDialog_Merchant_PurchaseItemSelected = "PurchaseItemSelected";

    /// <summary>
    /// The name of the merchant purchase not enough dialog.
    /// </summary>
    public static StaticString NPCDialog_Merchant_PurchaseNotEnoughResource = "PurchaseNotEnough";

    /// <summary>
    /// The name of the merchant purchase done dialog.
    /// </summary>
    public static StaticString NPCDialog_Merchant_PurchaseDone = "PurchaseDone";

    /// <summary>
    /// The name of the merchant sale initialization dialog.
    /// </summary>
    public static StaticString NPCDialog_Merchant_SaleIntroduction = "SaleIntroduction";

    /// <summary>
    /// The name of the merchant sale item selected dialog.
    /// </summary>
    public static StaticString NPCDialog_Merchant_SaleItemSelected = "SaleItemSelected";

    /// <summary>
    /// The name of the merchant sale done dialog.
    /// </summary>
    public static StaticString NPCDialog_Merchant_SaleDone = "SaleDone";
    #endregion

    #region Constructor
    /// <summary>
    /// These defaults apply when the XML omits the count and level attributes.
    /// </summary>
    public NPCMerchantConfig()
    {
        // Min and max both 1, so a merchant without these attributes generates exactly one item.
        this.ItemsCountMin = 1;
        this.ItemsCountMax = 1;
        // Both offsets at 0 place every generated item at the base level, with no spread. With -1
        // and 2, a base level of 5 would give levels 4 to 7.
        this.ItemsRelativeLevelMin = 0;
        this.ItemsRelativeLevelMax = 0;
    }
    #endregion
}
