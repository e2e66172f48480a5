/*
 * Game runtime state that replaces any existing session with a fresh one on entry. It opens that
 * session in single mode once the session service reports its creation, and releases it on exit.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public class RuntimeState_Game : RuntimeState
{
	public object[] Parameters { get; private set; }

	private ISessionService sessionService;

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		Parameters = parameters;

        this.sessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();
        if (this.sessionService != null)
        {
            // Subscribed before CreateSession so the handler is already attached when the session
            // gets created.
            this.sessionService.SessionChange += new EventHandler<SessionChangeEventArgs>(SessionService_SessionChange);
            this.sessionService.ReleaseSession();
            this.sessionService.CreateSession();
        }
	}

	public override void End(bool abort)
	{
		base.End(abort);

        if (this.sessionService != null)
        {
            // A new delegate over the same method and target compares equal, so this removes the
            // handler added in Begin.
            this.sessionService.SessionChange -= new EventHandler<SessionChangeEventArgs>(SessionService_SessionChange);
            this.sessionService.ReleaseSession();
            this.sessionService = null;
        }
	}

	private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case SessionChangeAction.SessionCreate:
			Diagnostics.Log("The session has been created; opening the session in 'Single' mode (default)...");
			e.Session.Open(SessionMode.Single, 1);
			break;
		}
	}
}
