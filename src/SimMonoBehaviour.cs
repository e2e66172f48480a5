using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Extending this class will allow making a simulation-driven entity that have an existence even between levels.
/// Deactivating or destroying a SimMonoBehaviour will make it inactive/forgotten for the game, using different approaches:
/// Deactivating: just Unity, hides object but leave the simulation object existing the same way
/// Destroying: remove the simulation object from its parent or the main menu, thus removing it from simulation and saves.
/// Creating: To create a SimMonoBehaviour in-game, ensure UniqueID is requested first and set it true or false if it need to be destroyed at level change
/// </summary>
[RequireComponent(typeof(UniqueID))]
public abstract class SimMonoBehaviour : MonoBehaviour
{
	private static IDatabase<SimulationDescriptor> simDescDB;
	private static Dictionary<StaticString, SimMonoBehaviour> simMonoBhvsByName = new Dictionary<StaticString, SimMonoBehaviour>();

	private bool isLoaded = false;
	private SimulationObject simObj;
	private SimulationObjectWrapper simWrapper;
	private List<SimMonoBehaviour> children = new List<SimMonoBehaviour>();
	private List<TimedSimulationDescriptor> timedDescriptors;

	public event SimRefreshedHandler OnSimRefreshed;

	public event SimChildAddedHandler OnSimChildAdded;

	public event SimChildRemovedHandler OnSimChildRemoved;

	public UniqueID UniqueID { get; protected set; }
	public static List<TemporarySimDescriptor> TempSimDescs { get; private set; }
	public SimMonoBehaviour SimParent { get; private set; }
	public List<SimMonoBehaviour> SimChildren { get { return children; } }

	#region delegates
	/// <summary>
	/// Defines a method to be called when this SimMonoBehaviour's SimulationObject has been refreshed.
	/// </summary>
	public delegate void SimRefreshedHandler(); //does not send SimObject as its always this MB SimObject

	/// <summary>
	/// Defines a method to be called when a new child SimulationObject is added to this SimMonoBehaviour.
	/// </summary>
	public delegate void SimChildAddedHandler(SimulationObject simObj);

	/// <summary>
	/// Defines a method to be called when a child SimulationObject is removed from this SimMonoBehaviour.
	/// </summary>
	public delegate void SimChildRemovedHandler(SimulationObject simObj);
	#endregion

	public static SimulationDescriptor[] GetDBDescriptorsByType(StaticString descType)
	{
		SimulationDescriptor[] simDescs = GetSimDescDatabase().GetValues();
		List<SimulationDescriptor> returnValue = new List<SimulationDescriptor>();
		foreach (SimulationDescriptor simDesc in simDescs)
		{
			if (simDesc.Type == descType)
				returnValue.Add(simDesc);
		}

		return returnValue.ToArray();
	}

	public static SimulationDescriptor GetDBDescriptorByName(StaticString descType)
	{
		return GetSimDescDatabase().GetValue(descType);
	}

	public static IDatabase<SimulationDescriptor> GetSimDescDatabase()
	{
		if (simDescDB == null)
			simDescDB = Databases.GetDatabase<SimulationDescriptor>(false);

		return simDescDB;
	}

	public static SimMonoBehaviour GetSimMonoBhvByName(StaticString name)
	{
		if (!simMonoBhvsByName.ContainsKey(name))
		{
			Diagnostics.LogError("No SimMonoBehaviour named \"" + name + "\" found!");
			return null;
		}
		return simMonoBhvsByName[name];
	}

	public static void ClearSimMonoBhvsByName()
	{
		simMonoBhvsByName.Clear();
	}

	public static void ClearTemporarySimDescriptors()
	{
		if (TempSimDescs != null)
			TempSimDescs.Clear();
	}

	public static void RestoreTempSimDescs(TemporarySimDescriptor[] tempSimDescs)
	{
		SimMonoBehaviour simMB;
		foreach (TemporarySimDescriptor tempSimDesc in tempSimDescs)
		{
			simMB = UniqueIDManager.Get(UniqueIDManager.GetTypeIDByName(tempSimDesc.SimObjType).ToString(), tempSimDesc.SimObjID) as SimMonoBehaviour;
			if (simMB != null)
			{
				simMB.AddTemporarySimDescriptor(tempSimDesc.DescName, tempSimDesc.EndTurn);
			}
			else
				Diagnostics.LogError("RestoreTempSimDescs: Unable to get {0}#{1}!", tempSimDesc.SimObjType, tempSimDesc.SimObjID);
		}
	}

	public static float ApplyDescModifier(float value, StaticString simPropName, SimulationDescriptor simDesc, string path = null)
	{
		if (simDesc != null)
		{
			for (int i = 0; i < simDesc.SimulationModifierDescriptors.Length; i++)
			{
				SimulationModifierDescriptors.SingleSimulationModifierDescriptor simModDesc = simDesc.SimulationModifierDescriptors[i] as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
				if (simModDesc != null && simModDesc.TargetPropertyName == simPropName)
				{
					//For now, check if Path is in the string
					if (path == null || string.IsNullOrEmpty(simModDesc.Path.ToString()) || simModDesc.Path.ToString().Contains(path))
					{
						float modifierValue;
						if (float.TryParse(simModDesc.Value, out modifierValue))
						{
							switch (simModDesc.Operation)
							{
								case SimulationModifierDescriptor.ModifierOperation.Addition:
									return value + modifierValue;
								case SimulationModifierDescriptor.ModifierOperation.Division:
									return value / modifierValue;
								case SimulationModifierDescriptor.ModifierOperation.Exponentiation:
									return Mathf.Pow(value, modifierValue);
								case SimulationModifierDescriptor.ModifierOperation.Multiplication:
									return value * modifierValue;
								case SimulationModifierDescriptor.ModifierOperation.Substraction:
									return value - modifierValue;
								default:
									Diagnostics.LogWarning("Unsuported ModifierOperation: " + simModDesc.Operation);
									break;
							}
						}
					}
				}
			}
		}
		return value;
	}

	public SimulationObject GetSimObj()
	{
		AssertIsLoaded();
		return simObj;
	}

	public SimulationObjectWrapper GetSimWrapper()
	{
		AssertIsLoaded();
		return simWrapper;
	}

	public void AssertIsLoaded()
	{
		if (!isLoaded)
			LoadSimObj();
	}

	/// <summary>
	/// Get the children SimulationObjects of the reference SimulationObject aka this.SimulationObject
	/// </summary>
	public List<SimulationObject> GetChildrenSimObj()
	{
		AssertIsLoaded();
		return simObj.Children;
	}

	/// <summary>
	/// Get all the children SimulationObjects of the reference SimulationObject aka this.SimulationObject
	/// Of the same type, in case we have several of the same kind
	/// </summary>
	/// <param name="type">The type to look for among children</param>
	public List<SimulationObject> GetChildrenSimObjByType(StaticString type)
	{
		AssertIsLoaded();
		return simObj.Children.FindAll(child => child.GetDescriptorFromType(type) != null);
	}

	/// <summary>
	/// Get the children SimMonoBehaviour of the reference SimMonoBehaviour aka this SimMonoBehaviour
	/// </summary>
	public List<SimMonoBehaviour> GetSimChildrenByType(StaticString type)
	{
		AssertIsLoaded();
		return children.FindAll(child => child.GetSimDescriptorByType(type) != null);
	}

	/// <summary>
	/// Add a SimMonoBehaviour as a child of the reference SimulationObject aka this SimulationObject
	/// Note: it does both SimulationObject-wise and SimMonoBehaviour-wise
	/// </summary>
	public void AddSimChild(SimMonoBehaviour simMB, bool refresh = true)
	{
		AssertIsLoaded();
		simMB.AssertIsLoaded();

		simObj.AddChild(simMB.simObj);
		if (refresh)
		{
			simMB.RefreshSim(false);
			RefreshSim();
		}

		simMB.SimParent = this;
		children.Add(simMB);

		if (OnSimChildAdded != null)
			OnSimChildAdded(simMB.simObj);
	}

	public void AddSimChild(SimulationObjectWrapper simObjWrapper, bool refresh = true)
	{
		AssertIsLoaded();

		simObj.AddChild(simObjWrapper);
		if (refresh)
			RefreshSim();

		if (OnSimChildAdded != null)
			OnSimChildAdded(simObjWrapper.SimulationObject);
	}

	/// <summary>
	/// Remove a SimMonoBehaviour as a child of the reference SimulationObject aka this SimulationObject
	/// Note: it does both SimulationObject-wise and SimMonoBehaviour-wise
	/// </summary>
	public void RemoveSimChild(SimMonoBehaviour simMB, bool refresh = true)
	{
		AssertIsLoaded();
		simMB.AssertIsLoaded();

		simObj.RemoveChild(simMB.simObj);
		if (refresh)
		{
			simMB.RefreshSim(false);
			RefreshSim();
		}

		simMB.SimParent = null;
		children.Remove(simMB);

		if (OnSimChildRemoved != null)
			OnSimChildRemoved(simMB.simObj);
	}

	public void RemoveSimChild(SimulationObjectWrapper simObjWrapper, bool refresh = true)
	{
		AssertIsLoaded();

		simObj.RemoveChild(simObjWrapper);
		if (refresh)
			RefreshSim();

		if (OnSimChildRemoved != null)
			OnSimChildRemoved(simObjWrapper.SimulationObject);
	}

	/// <summary>
	/// Refresh the reference simulation object (do not use on itself in a foreach loop).
	/// </summary>
	/// <param name="refreshParent">Set true if you want to refresh the parent (this simulation object will be refresh in the process)</param>
	/// <param name="refreshChildren">Set true if you want to refresh the children (this simulation object will not be refresh in the process)</param>
	public void RefreshSim(bool refreshParent = true, bool refreshChildren = false)
	{
		AssertIsLoaded();
		simObj.Refresh();

		if (refreshParent && SimParent != null)
			SimParent.RefreshSim();

		if (refreshChildren && children != null)
		{
			foreach (SimMonoBehaviour child in children)
				child.RefreshSim(false);
		}

		if (OnSimRefreshed != null)
			OnSimRefreshed();
	}

	/// <summary>
	/// Same as SimulationObject.AddDescriptor but followed by a RefreshSim
	/// </summary>
	public void AddSimDescriptor(string descName, bool refresh = true)
	{
		AddSimDescriptor(GetSimDescDatabase().GetValue(descName), refresh);
	}

	/// <summary>
	/// Same as SimulationObject.AddDescriptor but followed by a RefreshSim
	/// </summary>
	public void AddSimDescriptor(SimulationDescriptor simDescriptor, bool refresh = true)
	{
		AssertIsLoaded();

		bool addDescriptor = true;

		//Check if we are adding a temporary descriptor
		if (simDescriptor != null && simDescriptor.SimulationPropertyDescriptors != null)
		{
			for (int i = 0; i < simDescriptor.SimulationPropertyDescriptors.Length; i++)
			{
				if (simDescriptor.SimulationPropertyDescriptors[i].Name == SimulationProperties.Duration)
				{
					//We find a duration => a temporary descriptor
					SimulationPropertyDescriptor durProp = simDescriptor.SimulationPropertyDescriptors[i];
					TimedSimulationDescriptor durSimDesc = null;

					//Check if the descriptor was not already added
					for (int j = 0; j < timedDescriptors.Count; j++)
					{
						if (timedDescriptors[j].simDesc.Name == simDescriptor.Name)
						{
							durSimDesc = timedDescriptors[j];
							//Extend the duration
							durSimDesc.timer = durProp.BaseValue;
							//Do not add simDesc, to keep the old effects running
							addDescriptor = false;
							break;
						}
					}

					//We were not already running this descriptor, so it's a new one!
					if (durSimDesc == null)
					{
						timedDescriptors.Add(new TimedSimulationDescriptor(simDescriptor, durProp.BaseValue));
					}

					break;
				}
			}
		}

		if (addDescriptor)
			simObj.AddDescriptor(simDescriptor);
		if (refresh)
			RefreshSim();
	}

	public void AddTemporarySimDescriptor(string descName, int endTurn, bool refresh = true)
	{
		AddSimDescriptor(descName, refresh);
		if (TempSimDescs == null)
			TempSimDescs = new List<TemporarySimDescriptor>();
		TempSimDescs.Add(new TemporarySimDescriptor()
		{
			SimObjType = GetSimClass().ToString(),
			SimObjID = UniqueID.ID,
			DescName = descName,
			EndTurn = endTurn
		});

		if (TempSimDescs.Count == 1)
		{            
			IGameEventService gameEvtSrv = Services.GetService<IGameEventService>();
			gameEvtSrv.OnDungeonTurnChanged -= OnDungeonTurnChanged;
			gameEvtSrv.OnDungeonTurnChanged += OnDungeonTurnChanged;
		}
	}

	private static void OnDungeonTurnChanged()
	{
		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);

		TemporarySimDescriptor tempSimDesc;
		for (int i = 0; i < TempSimDescs.Count; i++)
		{
			tempSimDesc = TempSimDescs[i];
			if (dungeon.Turn >= tempSimDesc.EndTurn)
			{
				SimMonoBehaviour simObj = (SimMonoBehaviour)UniqueIDManager.Get(UniqueIDManager.GetTypeIDByName(tempSimDesc.SimObjType).ToString(), tempSimDesc.SimObjID);
				simObj.RemoveSimDescriptor(tempSimDesc.DescName);
				TempSimDescs.Remove(tempSimDesc);
				--i;
			}
		}

		if (TempSimDescs.Count < 1)
			Services.GetService<IGameEventService>().OnDungeonTurnChanged -= OnDungeonTurnChanged;
	}

	public void RemoveSimDescriptor(string descName, bool refresh = true)
	{
		AssertIsLoaded();
		simObj.RemoveDescriptorByName(descName);
		if (refresh)
			RefreshSim();
	}

	public void RemoveSimDescriptor(SimulationDescriptor simDescriptor, bool refresh = true)
	{
		RemoveSimDescriptor(simDescriptor.Name, refresh);
	}

	public float GetSimPropertyValue(StaticString name)
	{
		AssertIsLoaded();
		return simObj.GetPropertyValue(name);
	}

	public void SetSimPropertyBaseValue(StaticString name, float value, bool refresh = true)
	{
		AssertIsLoaded();
		simObj.SetPropertyBaseValue(name, value);
		if (refresh)
			RefreshSim();
	}

	public SimulationDescriptor GetSimDescriptorByType(StaticString descType)
	{
		AssertIsLoaded();
		return simObj.GetDescriptorFromType(descType);
	}

	protected virtual void Awake()
	{
		UniqueID = GetComponent<UniqueID>();

		//Temp. desc init
		timedDescriptors = new List<TimedSimulationDescriptor>();
	}

	protected virtual void Update()
	{
		//Temp. desc handling
		for (int i = 0; i < timedDescriptors.Count; i++)
		{
			timedDescriptors[i].timer -= Time.deltaTime;
			if (timedDescriptors[i].timer <= 0)
			{
				RemoveSimDescriptor(timedDescriptors[i].simDesc);
				timedDescriptors.RemoveAt(i);
				--i;
				continue;
			}
		}
	}

	protected virtual Type GetSimClass()
	{
		return this.GetType();
	}

	private void LoadSimObj()
	{
		if (isLoaded)
		{
			Diagnostics.LogError("Simulation data already loaded!");
			return;
		}

		if (UniqueID.ID == 0)
		{
			Diagnostics.LogError(name + " > LoadSimObj: requesting unique ID (shouldn't be needed!)");
			UniqueID.RequestUniqueID();
		}

		StaticString simObjName = (StaticString)((string)UniqueID.GetCategoryClearName() + "#" + UniqueID.ID);
		simObj = new SimulationObject(simObjName);
		simWrapper = new SimulationObjectWrapper(simObj);

		simObj.AddDescriptor(GetSimDescDatabase().GetValue(GetSimClass().ToString()));

		simObj.Refresh();

		isLoaded = true;

		simMonoBhvsByName.Add(simObjName, this);
	}

	/// <summary>
	/// Simple structure to associate a SimulationDescriptor with a timer
	/// </summary>
	private class TimedSimulationDescriptor
	{
		public SimulationDescriptor simDesc;
		public float timer;

		/// <param name="timer">In seconds (Unity's gameTime)</param>
		public TimedSimulationDescriptor(SimulationDescriptor simDesc, float timer)
		{
			this.simDesc = simDesc;
			this.timer = timer;
		}
	}
}
