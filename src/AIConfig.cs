/*
 * Datatable entry describing an AI profile by name and holding its list of target and interaction
 * rules loaded from XML. XmlSerializableName bridges the string Name attribute to the StaticString
 * Name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class AIConfig : IDatatableElement
{
	public AIConfig()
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
	
	[XmlArray("AITargetInteractionConfigs")]
	[XmlArrayItem(
			Type = typeof(AITargetInteractionConfig),
			ElementName = "AITargetInteractionConfig")]
	public AITargetInteractionConfig[] AITargetInteractionConfigs { get; set; }
}
