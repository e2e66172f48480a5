/*
 * Adds a cost to a weighted rarity entry and links it by name to an item hero rarity config for
 * its display color.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

[XmlType("Rarity")]
public class RarityConfig : ProbabilityConfig
  {
    [XmlAttribute("Cost")]
    public float Cost { get; private set; }

    public ItemHeroRarityConfig GetItemHeroRarityConfig()
    {
      IDatabase<ItemHeroRarityConfig> database = Databases.GetDatabase<ItemHeroRarityConfig>(false);
      Diagnostics.Assert(database != null);
      ItemHeroRarityConfig rarityConfig = (ItemHeroRarityConfig) null;
      // The lookup key is this rarity's own Name, so both datatables must use matching names.
      database.TryGetValue(this.Name, out rarityConfig);
      return rarityConfig;
    }

    public string GetRarityColorHexaValue()
    {
      // The result stays empty when no rarity config is found. Otherwise it is the hexadecimal key
      // converted from that config's ColorValue.
      string hexaKey = string.Empty;
      ItemHeroRarityConfig rarityConfig = this.GetItemHeroRarityConfig();
      if (rarityConfig != null)
        AgeUtils.ColorToHexaKey(rarityConfig.ColorValue, out hexaKey);
      return hexaKey;
    }
  }
