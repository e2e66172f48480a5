using System.Collections.Generic;

public class ControlEqualityComparer : IEqualityComparer<Control>
{
	public bool Equals(Control x, Control y)
	{
		return x == y;
	}

	public int GetHashCode(Control control)
	{
		return (int)control;
	}
}
