/*
 * Backstory entry tied to a hero. The XML Text attribute doubles as the entry's Name, so each
 * backstory is keyed by its own text.
 */
using Cyrotor;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class BackstoryConfig : IDatatableElement
{
	public BackstoryConfig()
	{
	}

	[XmlIgnore]
	public StaticString Name { get; private set;}
	
	[XmlAttribute("Text")]
	public string Text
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

	[XmlAttribute("Hero")]
	public string Hero { get; private set;}
}
