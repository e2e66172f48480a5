// Replacement for the framework's Xbox One user service interface
using Users;

namespace Cyrotor.Unity.XboxOne
{
	public interface IXboxUserService
	{
		User CurrentUser { get; set; }

		string CurrentUserGamertag { get; }

		bool IsSigningOut { get; set; }

		int LastValidSignedUserId { get; }

		User PreviousUser { get; }

		uint SigningJoystickId { get; set; }
	}
}
