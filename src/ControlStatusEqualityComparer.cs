using System.Collections.Generic;

public class ControlStatusEqualityComparer : IEqualityComparer<ControlStatus>
{
	public bool Equals(ControlStatus x, ControlStatus y)
	{
		return x == y;
	}

	public int GetHashCode(ControlStatus controlStatus)
	{
		return (int)controlStatus;
	}
}
