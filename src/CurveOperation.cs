/*
 * Combines several curves into one value by adding or multiplying them. GetValue evaluates each
 * child Curve and then each nested CurveOperation with the same room, folds the results starting
 * from the operation's identity, and clamps the total to Min/Max. Operations can therefore nest to
 * any depth.
 */
using System;
using Cyrotor;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class CurveOperation
{
    /// <summary>
    /// Infinite bounds leave results unclamped unless Min or Max is given in XML.
    /// </summary>
    public CurveOperation()
	{
        this.Min = float.NegativeInfinity; 
        this.Max = float.PositiveInfinity;
	}

    [XmlAttribute("Type")]
    public CurveOperationType Type { get; private set; }
    [XmlAttribute("Min")]
    public float Min { get; private set; }
    [XmlAttribute("Max")] 
    public float Max { get; private set; }
    [XmlElement("Curve")]
    public List<Curve> Curves { get; private set; }
    [XmlElement("CurveOperation")]
    public List<CurveOperation> CurveOperations { get; private set; }
    [XmlAttribute("Debug")] 
    public bool Debug { get; private set; }

    private float GetCappedValue(
        float value)
    {
        float cappedValue = Mathf.Max(Mathf.Min(
            value, this.Max), this.Min);
        if (this.Debug)
        {
            Diagnostics.LogWarning("CurveOperation.GetCappedValue cappedValue=" + cappedValue);
        }
        return cappedValue;
    }

    public float GetValue(
        Room room = null)
    {
        if (this.Debug)
        {
            Diagnostics.Log("CurveOperation.GetValue this.Type=" + this.Type);
        }

        // initialize the value
        float value = -1f;
        // The start value is the identity of the operation, so an operation with no children
        // yields a clamped 0 for Addition or 1 for Multiplication. Any other Type is logged and
        // returns -1 before any child is evaluated.
        switch (this.Type)
        {
            case CurveOperationType.Addition:
                value = 0;
                break;
            case CurveOperationType.Multiplication:
                value = 1;
                break;
            default:
                Diagnostics.LogError(
                    "CurveOperation.GetValue: invalid operation type: " +
                    this.Type + "!");
                return -1;
        }

        // collects the operand values
        List<float> curveValueList = new List<float>();
        // Child curves are evaluated before nested operations, each list in its own order.
        if (this.Curves != null)
        {
            float curveValue;
            foreach (Curve curve in this.Curves)
            {
                curveValue = curve.GetValue(room);
                if (this.Debug)
                {
                    Diagnostics.Log("CurveOperation.GetValue curveValue=" + curveValue);
                }
                curveValueList.Add(curveValue);
            }
        }
        if (this.CurveOperations != null)
        {
            float curveOpValue;
            foreach (CurveOperation curveOperation in this.CurveOperations)
            {
                // In this recursion, a nested operation clamps its own result to its own bounds
                // before it is combined here.
                curveOpValue = curveOperation.GetValue(room);
                if (this.Debug)
                {
                    Diagnostics.Log("CurveOperation.GetValue curveOpValue=" + curveOpValue);
                }
                curveValueList.Add(curveOpValue);
            }
        }

        //computes and caps the value
        foreach (float curveValue in curveValueList)
        {
            switch (this.Type)
            {
                case CurveOperationType.Addition:
                    value += curveValue;
                    break;
                case CurveOperationType.Multiplication:
                    value *= curveValue;
                    break;
                default:
                    Diagnostics.LogError(
                        "CurveOperation.GetValue: invalid operation type: " +
                        this.Type +"!");
                    return -1;
            }
        }
        return this.GetCappedValue(value);
    }
}
