// Replacement for the framework's simulation: an object of the simulation tree, holding descriptors and computing its properties.
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationObject
	{
		private readonly List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		private readonly Dictionary<string, float> baseValues = new Dictionary<string, float>();
		private readonly Dictionary<string, List<Modifier>> modifiers = new Dictionary<string, List<Modifier>>();
		private Dictionary<string, SimulationProperty> propertiesByName = new Dictionary<string, SimulationProperty>();
		private SimulationObject parent;
		private int pass;

		public SimulationObject(StaticString name)
		{
			this.Name = name;
			this.Children = new List<SimulationObject>();
			this.Properties = new PropertyCollection();
			this.Tags = new Tags();
		}

		internal event Action Refreshed;

		internal StaticString Name { get; private set; }

		public List<SimulationObject> Children { get; private set; }

		public PropertyCollection Properties { get; private set; }

		public Tags Tags { get; private set; }

		public void AddChild(SimulationObject child)
		{
			if (child == null || child.parent == this)
			{
				return;
			}
			if (child.parent != null)
			{
				child.parent.RemoveChild(child);
			}
			child.parent = this;
			this.Children.Add(child);
		}

		public void AddChild(SimulationObjectWrapper child)
		{
			this.AddChild(child.SimulationObject);
		}

		public void RemoveChild(SimulationObject child)
		{
			if (child != null && this.Children.Remove(child))
			{
				child.parent = null;
			}
		}

		public void RemoveChild(SimulationObjectWrapper child)
		{
			this.RemoveChild(child.SimulationObject);
		}

		public void AddDescriptor(SimulationDescriptor descriptor)
		{
			if (descriptor == null || !this.Tags.Add(descriptor.Name))
			{
				return;
			}
			this.descriptors.Add(descriptor);
		}

		public void RemoveDescriptorByName(string name)
		{
			int index = this.descriptors.FindIndex(descriptor => (string)descriptor.Name == name);
			if (index >= 0)
			{
				this.descriptors.RemoveAt(index);
				this.Tags.Remove(name);
			}
		}

		public SimulationDescriptor GetDescriptorFromType(StaticString type)
		{
			string typeName = type;
			return this.descriptors.Find(descriptor => (string)descriptor.Type == typeName);
		}

		public float GetPropertyValue(StaticString name)
		{
			SimulationProperty property;
			return this.propertiesByName.TryGetValue(name, out property) ? property.Value : 0f;
		}

		public void SetPropertyBaseValue(StaticString name, float value)
		{
			this.baseValues[name] = value;
		}

		public void Refresh()
		{
			SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.Next();
			SimulationObject root = this;
			while (root.parent != null)
			{
				root = root.parent;
			}
			List<SimulationObject> all = new List<SimulationObject>();
			root.Collect(all);
			List<SimulationObject> targets = new List<SimulationObject>();
			this.Collect(targets);
			foreach (SimulationObject target in targets)
			{
				target.pass = context.Pass;
				target.modifiers.Clear();
			}
			foreach (SimulationObject source in all)
			{
				foreach (SimulationDescriptor descriptor in source.descriptors)
				{
					foreach (SimulationModifierDescriptor modifier in descriptor.SimulationModifierDescriptors)
					{
						foreach (SimulationObject target in source.Resolve(modifier.Path))
						{
							if (target.pass == context.Pass)
							{
								target.AddModifier(new Modifier { Descriptor = modifier, Provider = descriptor, Source = source });
							}
						}
					}
				}
			}
			foreach (SimulationObject target in targets)
			{
				target.PrepareProperties();
			}
			foreach (SimulationObject target in targets)
			{
				foreach (SimulationProperty property in target.Properties.Data)
				{
					target.Evaluate(property, context);
				}
			}
			foreach (SimulationObject target in targets)
			{
				if (target.Refreshed != null)
				{
					target.Refreshed();
				}
			}
		}

		internal float ReadValue(string name, SimulationPropertyRefreshContext context)
		{
			SimulationProperty property;
			if (!this.propertiesByName.TryGetValue(name, out property))
			{
				return 0f;
			}
			return (context != null && context.Pass == this.pass) ? this.Evaluate(property, context) : property.Value;
		}

		private void Collect(List<SimulationObject> list)
		{
			list.Add(this);
			foreach (SimulationObject child in this.Children)
			{
				child.Collect(list);
			}
		}

		private void AddModifier(Modifier modifier)
		{
			List<Modifier> list;
			if (!this.modifiers.TryGetValue(modifier.Descriptor.TargetPropertyName, out list))
			{
				list = new List<Modifier>();
				this.modifiers.Add(modifier.Descriptor.TargetPropertyName, list);
			}
			list.Add(modifier);
		}

		private List<SimulationObject> Resolve(string path)
		{
			List<SimulationObject> current = new List<SimulationObject> { this };
			if (string.IsNullOrEmpty(path))
			{
				return current;
			}
			string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < segments.Length; i++)
			{
				StaticString segment = segments[i];
				List<SimulationObject> next = new List<SimulationObject>();
				if (segments[i] == "..")
				{
					foreach (SimulationObject simulationObject in current)
					{
						if (simulationObject.parent != null && !next.Contains(simulationObject.parent))
						{
							next.Add(simulationObject.parent);
						}
					}
				}
				else
				{
					SimulationObject ancestor = this;
					while (i == 0 && ancestor != null && !ancestor.Tags.Contains(segment))
					{
						ancestor = ancestor.parent;
					}
					if (i == 0 && ancestor != null)
					{
						next.Add(ancestor);
					}
					else
					{
						foreach (SimulationObject simulationObject in current)
						{
							next.AddRange(simulationObject.Children.FindAll(child => child.Tags.Contains(segment)));
						}
					}
				}
				current = next;
			}
			return current;
		}

		private void PrepareProperties()
		{
			Dictionary<string, SimulationProperty> previous = this.propertiesByName;
			this.propertiesByName = new Dictionary<string, SimulationProperty>();
			foreach (SimulationDescriptor descriptor in this.descriptors)
			{
				foreach (SimulationPropertyDescriptor propertyDescriptor in descriptor.SimulationPropertyDescriptors)
				{
					this.PrepareProperty(propertyDescriptor.Name, previous);
				}
			}
			foreach (string name in this.baseValues.Keys)
			{
				this.PrepareProperty(name, previous);
			}
			foreach (string name in this.modifiers.Keys)
			{
				this.PrepareProperty(name, previous);
			}
			this.Properties.Data = new SimulationProperty[this.propertiesByName.Count];
			this.propertiesByName.Values.CopyTo(this.Properties.Data, 0);
		}

		private void PrepareProperty(string name, Dictionary<string, SimulationProperty> previous)
		{
			if (this.propertiesByName.ContainsKey(name))
			{
				return;
			}
			SimulationProperty property;
			if (!previous.TryGetValue(name, out property))
			{
				property = new SimulationProperty(name);
			}
			property.Pass = 0;
			this.propertiesByName.Add(name, property);
		}

		private float Evaluate(SimulationProperty property, SimulationPropertyRefreshContext context)
		{
			if (property.Pass == context.Pass || property.Computing)
			{
				return property.Value;
			}
			property.Computing = true;
			string name = property.Name;
			float baseValue = 0f;
			if (!this.baseValues.TryGetValue(name, out baseValue))
			{
				foreach (SimulationDescriptor descriptor in this.descriptors)
				{
					foreach (SimulationPropertyDescriptor propertyDescriptor in descriptor.SimulationPropertyDescriptors)
					{
						if ((string)propertyDescriptor.Name == name)
						{
							baseValue = propertyDescriptor.BaseValue;
						}
					}
				}
			}
			float value = baseValue;
			property.ModifierProviders.Clear();
			List<Modifier> list;
			if (this.modifiers.TryGetValue(name, out list))
			{
				for (int stage = 0; stage < 4; stage++)
				{
					foreach (Modifier modifier in list)
					{
						if (Stage(modifier.Descriptor.Operation) == stage)
						{
							value = Apply(modifier.Descriptor.Operation, value, baseValue, modifier.Descriptor.ComputeValue(modifier.Source, this, context));
						}
					}
				}
				foreach (Modifier modifier in list)
				{
					if (!property.ModifierProviders.Contains(modifier.Provider))
					{
						property.ModifierProviders.Add(modifier.Provider);
					}
				}
			}
			property.BaseValue = baseValue;
			property.Value = value;
			property.Pass = context.Pass;
			property.Computing = false;
			return value;
		}

		private static int Stage(SimulationModifierDescriptor.ModifierOperation operation)
		{
			switch (operation)
			{
				case SimulationModifierDescriptor.ModifierOperation.RelativeAdd:
					return 1;
				case SimulationModifierDescriptor.ModifierOperation.Multiplication:
				case SimulationModifierDescriptor.ModifierOperation.MultiplyByPercentage:
				case SimulationModifierDescriptor.ModifierOperation.Division:
					return 2;
				case SimulationModifierDescriptor.ModifierOperation.Exponentiation:
					return 3;
				default:
					return 0;
			}
		}

		private static float Apply(SimulationModifierDescriptor.ModifierOperation operation, float value, float baseValue, float operand)
		{
			switch (operation)
			{
				case SimulationModifierDescriptor.ModifierOperation.Substraction:
					return value - operand;
				case SimulationModifierDescriptor.ModifierOperation.RelativeAdd:
					return value + baseValue * operand;
				case SimulationModifierDescriptor.ModifierOperation.Multiplication:
					return value * operand;
				case SimulationModifierDescriptor.ModifierOperation.MultiplyByPercentage:
					return value * (1f + operand);
				case SimulationModifierDescriptor.ModifierOperation.Division:
					return value / operand;
				case SimulationModifierDescriptor.ModifierOperation.Exponentiation:
					return (float)Math.Pow(value, operand);
				default:
					return value + operand;
			}
		}

		public class PropertyCollection
		{
			internal PropertyCollection()
			{
				this.Data = new SimulationProperty[0];
			}

			public int Count
			{
				get
				{
					return this.Data.Length;
				}
			}

			public SimulationProperty[] Data { get; internal set; }

			public SimulationProperty this[int index]
			{
				get
				{
					return this.Data[index];
				}
			}

			public IEnumerator<SimulationProperty> GetEnumerator()
			{
				return ((IEnumerable<SimulationProperty>)this.Data).GetEnumerator();
			}
		}

		private struct Modifier
		{
			public SimulationModifierDescriptor Descriptor;
			public SimulationDescriptor Provider;
			public SimulationObject Source;
		}
	}
}
