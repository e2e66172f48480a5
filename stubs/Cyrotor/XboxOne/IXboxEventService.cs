// Replacement for the framework's Xbox One event service interface (rich presence)
namespace Cyrotor.Unity.XboxOne
{
	public interface IXboxEventService
	{
		void SetPresenceString(string presenceId, object presenceParameters);
	}
}
