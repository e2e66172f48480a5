/*
 * XML-loaded rule that pairs an AI target type with an interaction and adds weighting, room
 * filters and a heuristic. It also builds the lookup key for that pair on first use and caches it.
 */
using Cyrotor;
using System.Xml.Serialization;
using UnityEngine;

public class AITargetInteractionConfig
{
    StaticString cachedTargetKey;
    
	/// <summary>
	/// Defaults are set before the serializer applies attributes, so an element that omits
	/// OverrideStayInRoom keeps -1 and one that omits Heuristic keeps Closest.
	/// </summary>
	public AITargetInteractionConfig()
	{
        OverrideStayInRoom = -1;
        Heuristic = AIHeuristic.Closest;
	}
	
	[XmlAttribute("TargetType")]
	public string XmlSerializableTargetType
	{
		get
		{
			return this.TargetType.ToString();
		}
		set
		{
            // The attribute text is parsed into the AITargetType enum, because TargetType itself
            // is ignored by the serializer.
            this.TargetType = value.ToEnum<AITargetType>();
		}
	}
	
	[XmlIgnore]
	public AITargetType TargetType { get; private set;}
	
	[XmlAttribute("Interaction")]
	public AIInteraction Interaction { get; private set;}
	
	[XmlAttribute("Weight")]
	public float Weight { get; private set;}
	
	[XmlAttribute("OverrideStayInRoom")]
	public int OverrideStayInRoom { get; private set;}
	
	[XmlAttribute("IgnoreSameRoomPriority")]
	public bool IgnoreSameRoomPriority { get; private set;}
	
	/// <summary>
	/// The XML attribute name differs from the property: DontFavorSameRoom is read from
	/// "IgnoreSameRoomPriority2".
	/// </summary>
	[XmlAttribute("IgnoreSameRoomPriority2")]
	public bool DontFavorSameRoom { get; private set;}
	
	[XmlAttribute("IgnoreFreeTargetPriority")]
	public bool IgnoreFreeTargetPriority { get; private set;}
	
	[XmlAttribute("SameRoomOnly")]
	public bool SameRoomOnly { get; private set;}

	[XmlAttribute("DifferentRoomOnly")]
	public bool DifferentRoomOnly { get; private set;}
	
	[XmlAttribute("Heuristic")]
	public AIHeuristic Heuristic { get; private set;}
	
	[XmlAttribute("MostPopulatedRoomSelectionRange")]
	public float MostPopulatedRoomSelectionRange { get; private set;}
	
	[XmlAttribute("ForbidAttack")]
	public bool ForbidAttack { get; private set;}
	
	[XmlAttribute("LocalEntityOnly")]
	public bool LocalEntityOnly { get; private set;}

	/// <summary>
	/// The key is computed from TargetType and Interaction on the first call and reused afterwards,
	/// so a later change to either would not be reflected.
	/// </summary>
	public StaticString GetTargetKey()
	{
        if (cachedTargetKey == null)            
        {
            cachedTargetKey = AITarget.GetTargetKey(TargetType, Interaction);
        }
        return cachedTargetKey;
    }
}
