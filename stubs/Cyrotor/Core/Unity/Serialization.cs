// Replacement for the framework's serialization manager (a manager with no service of its own: saves go through DataFileManager).
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Serialization
{
	public class SerializationManager : Manager
	{
	}
}
