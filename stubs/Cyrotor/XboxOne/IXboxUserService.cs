// Replacement for the framework's Xbox One user service interface
using System;
using Cyrotor.Unity.Platform;
using Users;

namespace Cyrotor.Unity.XboxOne
{
	public interface IXboxUserService
	{
		event EventHandler<GamepadsChangedEventArgs> OnGamepadsChanged;

		event EventHandler<EventArgs> OnXboxUserProfileLoaded;

		User CurrentUser { get; set; }

		string CurrentUserGamertag { get; }

		bool IsSigningOut { get; set; }

		int LastValidSignedUserId { get; }

		User PreviousUser { get; }

		uint SigningJoystickId { get; set; }
	}
}
