/*
 * Base runtime state that listens for the platform's lobby-join requests only while it is active.
 * It forwards each request to an overridable handler, whose default just logs the lobby and friend
 * IDs.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Platform;
using Cyrotor.Unity.Steam;

public class RuntimeState : FiniteState
{
	private IPlatformService SteamService { get; set; }

	public RuntimeState()
	{
		SteamService = Services.GetService<IPlatformService>();
		// The service is fetched once, at construction, and Begin and End depend on it being
		// present.
		Diagnostics.Assert(SteamService != null);
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		SteamService.SteamGameLobbyJoinRequested += SteamService_SteamGameLobbyJoinRequested;
	}

	public override void End(bool abort)
	{
		base.End(abort);

		SteamService.SteamGameLobbyJoinRequested -= SteamService_SteamGameLobbyJoinRequested;
	}

	protected virtual void OnGameLobbyJoinRequested(object sender, SteamGameLobbyJoinRequestedEventArgs e)
	{
        Diagnostics.Log(string.Format("[Social] OnGameLobbyJoinRequested lobby={0} user={1}.", new object[]
		    {
			    e.Message.m_steamIDLobby, 
			    e.Message.m_steamIDFriend
		    }));
	}

	private void SteamService_SteamGameLobbyJoinRequested(object sender, SteamGameLobbyJoinRequestedEventArgs e)
	{
		OnGameLobbyJoinRequested(sender, e);
	}
}
