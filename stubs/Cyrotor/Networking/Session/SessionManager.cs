// Replacement for the framework's session manager: it creates the game's session class, updates it each frame and relays its changes.
using System;
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Session
{
	public class SessionManager : Manager, ISessionService
	{
		public event EventHandler<SessionChangeEventArgs> SessionChange;

		public Type SessionClass { get; set; }

		public Session Session { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<ISessionService>(this);
		}

		public void CreateSession()
		{
			this.ReleaseSession();
			this.Session = (Session)Activator.CreateInstance(this.SessionClass);
			this.Session.SessionChange += this.Session_SessionChange;
			this.Session.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.SessionCreate, this.Session));
		}

		public void ReleaseSession()
		{
			Session session = this.Session;
			if (session == null)
			{
				return;
			}
			session.Close();
			session.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Dispose, session));
			session.SessionChange -= this.Session_SessionChange;
			this.Session = null;
		}

		private void Update()
		{
			if (this.Session != null)
			{
				this.Session.Update();
			}
		}

		private void Session_SessionChange(object sender, SessionChangeEventArgs e)
		{
			if (this.SessionChange != null)
			{
				this.SessionChange(this, e);
			}
		}
	}
}
