/*
 * Datatable entry mapping a dialog name to its text, with the XML name attribute bridged to the
 * StaticString Name.
 */
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DialogConfig : IDatatableElement
{
	public DialogConfig()
	{
	}

	[XmlIgnore]
	public StaticString Name { get; private set;}
	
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

	[XmlAttribute("Text")]
	public string Text { get; private set;}
}
