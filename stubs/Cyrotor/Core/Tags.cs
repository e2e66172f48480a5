// Replacement for the framework's Tags: the set of names (descriptors) a simulation object carries.
using System.Collections.Generic;

namespace Cyrotor
{
	public class Tags : HashSet<StaticString>
	{
	}
}
