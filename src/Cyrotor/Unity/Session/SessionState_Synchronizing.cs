/*
 * Session state held while the session waits for time synchronization. Begin obtains the time sync
 * service and posts a local chat notice. Each Run checks whether partial synchronization has been
 * reached and, once it has, requests the change to the Opened state. End posts a second notice.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
namespace Cyrotor.Unity.Session
{
	public class SessionState_Synchronizing : SessionState
	{
		private ITimeSynchronizationService timeSyncService;

		public SessionState_Synchronizing(Cyrotor.Unity.Session.Session session) : base(session)
		{
		}
		
		public override void Begin(params object[] parameters)
		{
			base.Begin(parameters);
			this.timeSyncService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Networking.ITimeSynchronizationService>();
			Diagnostics.Assert(this.timeSyncService != null);
			((SessionSteam)this.Session).SendLocalChatMessage("s:/Synchronizing...");
		}
		
		public override void End(bool abort)
		{
			base.End(abort);
			((SessionSteam)this.Session).SendLocalChatMessage("s:/Synchronized.");
		}
		
		public override void Run()
		{
			if (this.timeSyncService.PartiallySynchronized)
			{
				base.Session.PostStateChange(typeof(SessionState_Opened), new object[0]);
			}
		}
	}
}
