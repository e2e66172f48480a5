// Replacement for the framework's Xbox One networking manager, a plain stand-in: Xbox Live is not running, the online state never changes
using UnityEngine;

namespace Cyrotor.Unity.XboxOne
{
	public class XboxOneNetworkingManager : MonoBehaviour
	{
		public void CheckOnlineState()
		{
		}
	}
}
