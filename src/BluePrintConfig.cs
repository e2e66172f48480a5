/*
 * Blueprint entry naming a module by category, name and level, along with its research cost. It
 * resolves the module's config from the ModuleConfig database and lazily builds a SimulationObject
 * from the module's descriptors, then caches it.
 */
using Cyrotor;
using System.Xml.Serialization;
using UnityEngine;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class BluePrintConfig : IDatatableElement
{
    private SimulationObject moduleSimObj;
    
    /// <summary>
    /// This flag is separate because null is a valid cached result for a module without a SimClass,
    /// so the object reference alone cannot tell "not built" from "built as null".
    /// </summary>
    private bool isSimObjCached;
    
	public BluePrintConfig()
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
	
	[XmlAttribute("ModuleCategory")]
	public ModuleCategory ModuleCategory { get; private set;}

	[XmlAttribute("ModuleName")]
	public string ModuleName { get; private set;}
	
	[XmlAttribute("ModuleLevel")]
	public int ModuleLevel { get; private set;}

	[XmlAttribute("ResearchScienceCost")]
	public float ResearchScienceCost { get; private set;}
	
	[XmlAttribute("AdditionalLocalizationKey")]
	public string AdditionalLocalizationKey { get; private set;}

	/// <summary>
	/// Looks up the database on each call; nothing is cached here.
	/// </summary>
	public ModuleConfig GetModuleConfig() 
	{ 
		return Databases.GetDatabase<ModuleConfig>().GetValue(this.ModuleName); 
	}

	public SimulationObject GetModuleSimObj()
	{
        if (!this.isSimObjCached)
        {
            ModuleConfig moduleConfig = this.GetModuleConfig();
            if (string.IsNullOrEmpty(moduleConfig.SimClass))
            {
                this.moduleSimObj = null;
            }
            else
            {
                IDatabase<SimulationDescriptor> simDescDatabase = SimMonoBehaviour.GetSimDescDatabase();
                this.moduleSimObj = new SimulationObject(Name);
                this.moduleSimObj.AddDescriptor(simDescDatabase.GetValue(moduleConfig.SimClass));
                this.moduleSimObj.AddDescriptor(simDescDatabase.GetValue(ModuleName));
                // Level descriptors stack on top of the base ones: for ModuleName "M" and
                // ModuleLevel 3 the loop adds "M_LVL2" then "M_LVL3". A level of 1 or below adds
                // none.
                if (ModuleLevel > 1)
                {
                    int moduleLevel = ModuleLevel;
                    for (int moduleLevelIt = 2; moduleLevelIt <= moduleLevel; moduleLevelIt++)
                    {
                        this.moduleSimObj.AddDescriptor(simDescDatabase.GetValue(ModuleName + "_LVL" + moduleLevelIt));
                    }
                }
                this.moduleSimObj.Refresh();
            }
            this.isSimObjCached = true;
        }
        return this.moduleSimObj;
	}
}
