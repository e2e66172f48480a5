/*
 * Extends the hero item category parameters with a default equipped item.
 */
using System.Xml.Serialization;

public class EquipmentSlotConfig : ItemHeroConfig.ItemHeroCategoryParameters {

  [XmlElement(typeof(ItemDatatableReference), ElementName = "DefaultEquippedItem")]
  public ItemDatatableReference DefaultEquippedItem { get; private set; }
}
