/*
 * Declares no members; all fields and weighting come from DynamicEventConfig.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DynamicDungeonEventConfig : DynamicEventConfig {
}
