/*
 * Describes an equipment category read from XML, made of a name and a list of allowed hero types,
 * each with its own name. The XmlSerializableName wrappers convert the string attributes to and
 * from StaticString, so the serializer sees plain strings while code compares StaticString values.
 * The lookup and validation methods scan AvailableTypes linearly, and a null or empty list means
 * no type matches.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class ItemHeroCategoryConfig : IDatatableElement
{
    [XmlType("AvailableType")]
    public class ItemHeroType
    {
        [XmlIgnore]
        public StaticString Name { get; private set; }

        #region Serializable members

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        #endregion
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlArray("AvailableTypes")]
    [XmlArrayItem(Type = typeof(ItemHeroType), ElementName = "AvailableType")]
    public ItemHeroType[] AvailableTypes { get; private set; }

    /// <summary>
    /// Returns the first type whose Name equals name, so with duplicate names the earlier entry
    /// wins; it returns null when nothing matches or the list is null or empty.
    /// </summary>
    public ItemHeroType GetItemHeroTypeByName(StaticString name)
    {
        if (this.AvailableTypes == null || this.AvailableTypes.Length == 0)
            return null;

        for (int index = 0; index < this.AvailableTypes.Length; ++index)
        {
            if (name == this.AvailableTypes[index].Name)
                return this.AvailableTypes[index];
        }

        return null;
    }

    /// <summary>
    /// A null type counts as valid. Otherwise the instance itself must be in AvailableTypes,
    /// because == on this class with no overload compares references, so a separate object with the
    /// same name does not match.
    /// </summary>
    public bool IsItemHeroTypeValid(ItemHeroType type)
    {
        if (type == null)
            return true;

        if (this.AvailableTypes == null || this.AvailableTypes.Length == 0)
            return false;

        for (int index = 0; index < this.AvailableTypes.Length; ++index)
        {
            if (type == this.AvailableTypes[index])
                return true;
        }

        return false;
    }

    /// <summary>
    /// A null name is accepted, but a name absent from AvailableTypes is rejected, through the same
    /// scan as GetItemHeroTypeByName.
    /// </summary>
    public bool IsItemHeroTypeValid(StaticString name)
    {
        if (name == null)
            return true;

        return this.GetItemHeroTypeByName(name) != null;
    }

    #region Serializable members

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    #endregion
}
