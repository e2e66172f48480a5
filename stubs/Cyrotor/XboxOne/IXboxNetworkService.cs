// Replacement for the framework's Xbox One network service interface
namespace Cyrotor.Unity.XboxOne
{
	public interface IXboxNetworkService
	{
	}
}
