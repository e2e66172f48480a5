/*
 * Datatable entry describing an attack type: whether it fires a projectile and how fast, sound and
 * burn effect paths, status flags, and the name of a simulation modifier. Name is bridged between
 * the XML string attribute and StaticString through XmlSerializableName.
 */
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Unity.Simulation;
public class AttackTypeConfig : IDatatableElement
{
	public AttackTypeConfig()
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
	
	[XmlAttribute("UseProjectile")]
	public bool UseProjectile { get; private set;}
	
	[XmlAttribute("ProjectileSpeed")]
	public float ProjectileSpeed { get; private set;}
	
	[XmlAttribute("SFXPath")]
	public string SFXPath { get; private set;}

	[XmlAttribute("AttackLoopSFXPath")]
	public string AttackLoopSFXPath { get; private set;}

    [XmlAttribute("SelfDestruct")]
    public bool SelfDestruct { get; private set; }

    [XmlAttribute("InflictTrouble")]
    public bool InflictTrouble { get; private set; }

    [XmlAttribute("InflictPoison")]
    public bool InflictPoison { get; private set; }

    [XmlAttribute("ImpactFollowTarget")]
    public bool ImpactFollowTarget { get; private set; }

    [XmlAttribute("BurnVFXPath")]
    public string BurnVFXPath { get; private set;}

    [XmlAttribute("BurnSFXPath")]
    public string BurnSFXPath { get; private set;}

    /// <summary>
    /// Only the modifier's name comes from XML. The matching SimulationDescriptor below is not
    /// serialized and has a public setter, so it can be assigned after loading.
    /// </summary>
    [XmlAttribute("SimulationModifierName")]
    public string SimulationModifierName { get; private set; }

    [XmlIgnore]
    public SimulationDescriptor SimulationModifier { get; set; }

}
