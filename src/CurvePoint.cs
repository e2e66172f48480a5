/*
 * One XML point of a Curve: position X, value Y, and how the segment after it slopes.
 */
using System.Xml.Serialization;

public class CurvePoint
{
	public CurvePoint()
	{
	}

	[XmlAttribute("X")]
	public float X { get; private set;}
	[XmlAttribute("Y")]
	public float Y { get; private set;}
	/// <summary>
	/// NegativeInfinity marks an absent Factor attribute; Curve tests for it to choose between
	/// Factor and Link.
	/// </summary>
	private float factor = float.NegativeInfinity;
	[XmlAttribute("Factor")]
	public float Factor { 
		get
		{
			return factor;
		}
		private set
		{
			factor = value;
		}
	}
	[XmlAttribute("Link")]
	public bool Link { get; private set;}
}
