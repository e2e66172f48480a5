// Stand-in for the Xbox Live users plugin: a console user (none exist here)
using System.Collections.Generic;

namespace Users
{
	public class User
	{
		public int Id { get; }

		public int Index { get; }

		public bool IsSignedIn { get; }

		public List<ulong> pairedControllerIds { get; } = new List<ulong>();
	}
}
