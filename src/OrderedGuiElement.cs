/*
 * GUI element carrying an integer Order that is read from an XML "Order" element.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class OrderedGuiElement : GuiElement
{
    [XmlElement("Order")]
    public int Order { get; set; }
}
