/*
 * Entry linking a hero to a descriptor. It stores no name and instead builds one from a fixed
 * prefix followed by Hero and Descriptor, so hero "A" and descriptor "B" give
 * "DialogGameplayAddDescriptorConfigAB".
 */
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DialogGameplayAddDescriptorConfig : IDatatableElement
{
	public DialogGameplayAddDescriptorConfig()
	{
	}

	[XmlIgnore]
	public StaticString Name 
	{
		get 
		{ 
			return "DialogGameplayAddDescriptorConfig" + this.Hero + this.Descriptor; 
		} 
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name;
		}
	}

	[XmlAttribute("Hero")] 
	public string Hero { get; private set;}
	
	[XmlAttribute("Descriptor")] 
	public string Descriptor { get; private set;}
}
