// Replacement for the framework's session service contract and the session event arguments.
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Session
{
	public enum SessionChangeAction
	{
		SessionCreate,
		Opened,
		Closed,
		Aborted,
		Stopped,
		Dispose,
		LobbyMemberDataChange,
		RefreshContent,
		LoginRequest,
		LoginSuccess,
		LoginFail
	}

	public interface ISessionService : IService
	{
		event EventHandler<SessionChangeEventArgs> SessionChange;

		Session Session { get; }

		void CreateSession();

		void ReleaseSession();
	}

	public class SessionChangeEventArgs : EventArgs
	{
		public SessionChangeEventArgs(SessionChangeAction action, Session session)
		{
			this.Action = action;
			this.Session = session;
		}

		public SessionChangeAction Action { get; private set; }

		public Session Session { get; private set; }
	}

	public class LobbyChatMessageEventArgs : EventArgs
	{
		public LobbyChatMessageEventArgs(string message, SteamID steamIDUser)
		{
			this.Message = message;
			this.SteamIDUser = steamIDUser;
		}

		public string Message { get; private set; }

		public SteamID SteamIDUser { get; private set; }
	}
}
