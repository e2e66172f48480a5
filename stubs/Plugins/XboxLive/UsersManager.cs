// Stand-in for the Xbox Live users plugin: the console's users (one local user at first, signed out), the account picker that signs in the user of the pad, and another user signing in on the pad.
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
		// The console's one pad.
		public const ulong PadControllerId = 1UL;

		public static event Action<int, int> OnSignInComplete;

		public static event Action<int> OnUserSignIn;

		public static List<User> Users { get; } = new List<User> { UsersManager.PairedWithPad(new User(1, 0, "Player")) };

		public static bool IsSomeoneSignedIn
		{
			get { return UsersManager.Users.Exists(user => user.IsSignedIn); }
		}

		public static User FindUserById(int id)
		{
			return UsersManager.Users.Find(user => user.Id == id);
		}

		// The account picker: the user the pad is paired with signs in (result 1: a user was picked).
		public static void RequestSignIn(AccountPickerOptions options, ulong controllerId)
		{
			User user = UsersManager.Users.Find(candidate => candidate.pairedControllerIds.Contains(UsersManager.PadControllerId));
			UsersManager.SignIn(user);
			if (UsersManager.OnSignInComplete != null)
			{
				UsersManager.OnSignInComplete(1, user.Id);
			}
		}

		// Another user signs in on the pad, the first time under this name a new user of the console; the pad is paired with it.
		public static void SignInOnPad(string gameDisplayName)
		{
			User user = UsersManager.Users.Find(candidate => candidate.GameDisplayName == gameDisplayName);
			if (user == null)
			{
				user = new User(UsersManager.Users.Count + 1, UsersManager.Users.Count, gameDisplayName);
				UsersManager.Users.Add(user);
			}
			foreach (User other in UsersManager.Users)
			{
				other.pairedControllerIds.Remove(UsersManager.PadControllerId);
			}
			UsersManager.SignIn(UsersManager.PairedWithPad(user));
		}

		private static User PairedWithPad(User user)
		{
			user.pairedControllerIds.Add(UsersManager.PadControllerId);
			return user;
		}

		private static void SignIn(User user)
		{
			user.IsSignedIn = true;
			if (UsersManager.OnUserSignIn != null)
			{
				UsersManager.OnUserSignIn(user.Id);
			}
		}
	}
}
