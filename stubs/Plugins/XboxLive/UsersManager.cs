// Stand-in for the Xbox Live users plugin: not running, no user signed in, so no sign-in event is ever raised
using System;
using System.Collections.Generic;

namespace Users
{
	public enum AccountPickerOptions
	{
		Default
	}

	public static class UsersManager
	{
		public static event Action<int, int> OnSignInComplete;

		public static event Action<int> OnUserSignIn;

		public static List<User> Users { get; } = new List<User>();

		public static bool IsSomeoneSignedIn
		{
			get { return false; }
		}

		public static User FindUserById(int id)
		{
			return null;
		}

		public static void RequestSignIn(AccountPickerOptions options, ulong controllerId)
		{
		}
	}
}
