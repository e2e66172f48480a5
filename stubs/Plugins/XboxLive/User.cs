// Stand-in for the Xbox Live users plugin: a user of the console, signed in or not, with the pads paired to it.
using System.Collections.Generic;

namespace Users
{
	public class User
	{
		internal User(int id, int index, string gameDisplayName)
		{
			this.Id = id;
			this.Index = index;
			this.GameDisplayName = gameDisplayName;
		}

		public int Id { get; }

		public int Index { get; }

		public string GameDisplayName { get; }

		public bool IsSignedIn { get; internal set; }

		public List<ulong> pairedControllerIds { get; } = new List<ulong>();
	}
}
