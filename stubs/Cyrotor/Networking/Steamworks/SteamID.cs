// Stand-in for Steam: a 64-bit Steam identifier.
namespace Cyrotor.Interop.Steamworks
{
	public class SteamID
	{
		private readonly ulong value;

		public SteamID(ulong value)
		{
			this.value = value;
		}

		public bool IsValid
		{
			get
			{
				return this.value != 0UL;
			}
		}

		public ulong UInt64AccountID
		{
			get
			{
				return this.value;
			}
		}

		public static explicit operator ulong(SteamID steamID)
		{
			return steamID.value;
		}

		public override string ToString()
		{
			return this.value.ToString();
		}
	}
}
