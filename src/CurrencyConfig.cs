/*
 * Currency entry whose XML name is also parsed into the FIDS enum. It carries an exchange rate and
 * a curve-driven merchant weight, and its static lookup finds an entry by enum value.
 */
using System;
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CurrencyConfig : IDatatableElement
{
    public CurrencyConfig()
    {
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlIgnore]
    public FIDS Currency { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return Name;
        }
        set
        {
            // Setting the name from XML fills both Name and Currency, which keeps the two in step.
            Name = value;
            Currency = value.ToEnum<FIDS>();
        }
    }

    [XmlElement(Type = typeof(CurveDefinedValue),
                ElementName = "MerchantProbWeight")]
    public CurveDefinedValue MerchantProbWeight { get; private set; }

    [XmlAttribute("ExchangeRate")] 
    public float ExchangeRate { get; private set; }

    public static CurrencyConfig GetCurrencyConfig(FIDS currency)
    {
        IDatabase<CurrencyConfig> currencyDbase = Databases.GetDatabase<CurrencyConfig>();
        // The key is the enum value's name, so this only finds entries whose XML Name matches that
        // spelling.
        return currencyDbase.GetValue(new StaticString(currency.ToString()));
    }
}
