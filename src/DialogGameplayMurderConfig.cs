/*
 * Entry pairing two heroes with a Random flag. Its Name is computed from a fixed prefix, Hero1,
 * Hero2 and the flag, which concatenates as True or False, so each combination yields its own key.
 */
using System;
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class DialogGameplayMurderConfig : IDatatableElement
{
	public DialogGameplayMurderConfig()
	{
	}

	[XmlIgnore]
	public StaticString Name 
	{
		get 
		{ 
			return "DialogGameplayMurderConfig" + this.Hero1 + this.Hero2 + this.Random;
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

	[XmlAttribute("Hero1")] 
	public string Hero1 { get; private set;}

	[XmlAttribute("Hero2")] 
	public string Hero2 { get; private set;}
	
	[XmlAttribute("Random")] 
	public bool Random { get; private set;}
}
