/*
 * Base for datatable entries whose Name is a StaticString. The XML serializer ignores Name and
 * reads and writes the string property XmlSerializableName instead, as the attribute Name,
 * converting to and from Name on each access.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

public abstract class DatatableElement : IDatatableElement
{
    #region Protected methods

    protected DatatableElement()
    {
    }

    #endregion

    #region Public members

    [XmlIgnore]
    public virtual StaticString Name { get; protected set; }

    [XmlAttribute("Name")]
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

    #endregion
}
