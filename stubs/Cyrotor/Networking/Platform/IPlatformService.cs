// Replacement for the framework's platform service contract and its user and gamepad event arguments.
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;

namespace Cyrotor.Unity.Platform
{
	public interface IPlatformService : IService
	{
		event EventHandler<EventArgs> OnCurrentUserChanged;

		event EventHandler<UserChangedEventArgs> OnUserChanged;

		event EventHandler<UserChangedEventArgs> OnUserSignedOut;

		event EventHandler<UserChangedEventArgs> OnUserSignOutStarted;

		event EventHandler<SignInCompleteEventArgs> OnUserSignInMenuClosed;

		event EventHandler<SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;

		bool IsPlatformSpecificRunning { get; }
	}

	public class UserChangedEventArgs : EventArgs
	{
		public UserChangedEventArgs(uint idUser, bool wasAdded)
		{
			this.IDUser = idUser;
			this.WasAdded = wasAdded;
		}

		public uint IDUser { get; private set; }

		public bool WasAdded { get; private set; }
	}

	public class SignInCompleteEventArgs : EventArgs
	{
		public SignInCompleteEventArgs(int resultType, int userId, bool sameUser)
		{
			this.ResultType = resultType;
			this.UserId = userId;
			this.SameUser = sameUser;
		}

		public int ResultType { get; private set; }

		public int UserId { get; private set; }

		public bool SameUser { get; private set; }
	}

	public class GamepadsChangedEventArgs : EventArgs
	{
		public GamepadsChangedEventArgs(bool isAnyGamepadDetected)
		{
			this.IsAnyGamepadDetected = isAnyGamepadDetected;
		}

		public bool IsAnyGamepadDetected { get; private set; }
	}
}
