/*
 * Wrapper that evaluates a value from either one Curve or one CurveOperation tree, passing the
 * optional room through. Exactly one of the two must be present in the XML.
 */
using System;
using UnityEngine;
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;


public class CurveDefinedValue 
{
    public CurveDefinedValue()
	{
	}

    /// <summary>
    /// Not read from XML and never assigned here.
    /// </summary>
    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlElement(Type = typeof(Curve), 
                ElementName = "Curve")]
    public Curve Curve { get; private set; }
    
    [XmlElement(Type = typeof(CurveOperation), 
                ElementName = "CurveOperation")]
    public CurveOperation CurveOperation { get; private set; }

    [XmlAttribute("Debug")]
    public bool Debug { get; private set; }

    /// <summary>
    /// With Debug set, logs the room and which of the two members is set before evaluating.
    /// </summary>
    public float GetValue(
            Room room = null)
    {
        if (this.Debug)
        {
            Diagnostics.Log(
                "CurveDefinedValue.GetValue room=" + room);
            Diagnostics.Log(
                "CurveDefinedValue.GetValue this.Curve=" +
                (this.Curve != null ? this.Curve.ToString() : "<NULL>"));
            Diagnostics.Log(
                "CurveDefinedValue.GetValue this.CurveOperation=" +
                (this.CurveOperation != null ? this.CurveOperation.ToString() : "<NULL>"));
        }

        // Having both, or neither, is logged as an error and yields -1 rather than choosing one.
        if (this.Curve != null && this.CurveOperation != null)
        {
            Diagnostics.LogError("CurveOperation.GetValue: Curve AND CurveOperation defined!");
            return -1;
        }
        if (this.Curve != null)
        {
            return this.Curve.GetValue(room);
        }
        if (CurveOperation != null)
        {
            return this.CurveOperation.GetValue(room);
        }
        Diagnostics.LogError("CurveOperation.GetValue: neither Curve nor CurveOperation defined!");
        return -1;
    }
}
