// Replacement for the framework's GUI effect parsing: the readable text of a descriptor's effects.
namespace Cyrotor.Unity.Gui.SimulationEffect
{
	public class EffectDescription
	{
		private readonly string text;

		internal EffectDescription(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return this.text;
		}
	}
}
