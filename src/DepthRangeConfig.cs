/*
 * Level range that also carries a starting room opening number. Its GetValue is a base stub that
 * logs an error and returns -1, so derived range types must supply the real value.
 */
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;
using System.Xml;

public class DepthRangeConfig : LevelRangeConfig
{
	public DepthRangeConfig()
	{
	}
	
	[XmlAttribute("Start")]
	public int Start { get; private set;}
	
	public virtual float GetValue(int roomOpeningNumber = 0, float roomSurface = 0, float currentTotalValue = 0)
	{
		Diagnostics.LogError("GetValue method has to be implemented in child class");
		return -1;
	}
}
