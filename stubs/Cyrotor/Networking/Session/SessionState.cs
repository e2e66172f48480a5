// Replacement for the framework's session states: a state of a session, and the state of an opened session.
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Session
{
	public class SessionState : FiniteState
	{
		public SessionState(Session session)
		{
			this.Session = session;
		}

		public Session Session { get; private set; }
	}

	public class SessionState_Opened : SessionState
	{
		public SessionState_Opened(Session session) : base(session)
		{
		}

		public override void Begin(params object[] parameters)
		{
			base.Begin(parameters);
			this.Session.IsOpened = true;
			this.Session.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Opened, this.Session));
		}
	}
}
