// Replacement for the framework's GUI effect parsing: turns the modifiers of a SimulationDescriptor into effect lines.
using System.Collections.Generic;
using System.Globalization;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Gui.SimulationEffect
{
	public class SimulationEffectParser
	{
		public IGuiService GuiService { get; set; }

		public EffectDescription Parse(SimulationDescriptor descriptor)
		{
			List<string> lines = new List<string>();
			foreach (SimulationModifierDescriptor modifier in descriptor.SimulationModifierDescriptors)
			{
				SimulationModifierDescriptors.SingleSimulationModifierDescriptor single = modifier as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
				string value = (single != null) ? single.Value : string.Empty;
				float number;
				if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				{
					bool percent = modifier.Operation == SimulationModifierDescriptor.ModifierOperation.MultiplyByPercentage || modifier.Operation == SimulationModifierDescriptor.ModifierOperation.RelativeAdd;
					value = (percent ? (100f * number) : number).ToString(CultureInfo.InvariantCulture) + (percent ? "%" : string.Empty);
				}
				string prefix = Prefix(modifier.Operation);
				string line = ((prefix == "+" && value.StartsWith("-")) ? string.Empty : prefix) + value + " " + modifier.TargetPropertyName;
				lines.Add(string.IsNullOrEmpty(modifier.Path) ? line : line + " (" + modifier.Path + ")");
			}
			return new EffectDescription(string.Join("\n", lines));
		}

		private static string Prefix(SimulationModifierDescriptor.ModifierOperation operation)
		{
			switch (operation)
			{
				case SimulationModifierDescriptor.ModifierOperation.Substraction:
					return "-";
				case SimulationModifierDescriptor.ModifierOperation.Multiplication:
					return "x";
				case SimulationModifierDescriptor.ModifierOperation.Division:
					return "/";
				case SimulationModifierDescriptor.ModifierOperation.Exponentiation:
					return "^";
				default:
					return "+";
			}
		}
	}
}
