/*
 * Waits for every expected client to connect and report GameClientState_GameLaunchedAndReady, then
 * moves to GameServerState_AllDungeonsInstantiated. Begin starts the coroutine, and Run steps it
 * once per call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

public class GameServerState_GameLaunchedAndReady : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_GameLaunchedAndReady(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync());
	}

	public override void End(bool abort)
	{
		this.coroutine = null;
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_AllDungeonsInstantiated), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		Diagnostics.Assert(this.GameServer != null);
		Diagnostics.Assert(this.GameServer.Session != null);
		switch (this.GameServer.Session.SessionMode)
		{
			case SessionMode.Private:
			case SessionMode.Friends:
			case SessionMode.Public:
				// In network sessions, the wait lasts until there are as many connections as
				// active lobby members.
				yield return this.SynchronizeOnClientConnections();
				break;
			case SessionMode.Local:
				// A local session only needs one connection. Any other session mode skips straight
				// to the state check below.
				while (this.GameServer.GameClientConnections.Count < 1)
				{
					yield return null;
				}
				break;
		}
		while (!this.VerifyGameClientStateSynchronization<GameClientState_GameLaunchedAndReady>())
		{
			// While waiting, pending download-game requests are answered each frame.
			this.RespondToDownloadGameRequests();
			yield return null;
		}

		Diagnostics.Log("All clients are GameClientState_GameLaunchedAndReady!", new object[0]);
	}

	private IEnumerator SynchronizeOnClientConnections()
	{
		while (this.GameServer.GameClientConnections.Count < this.GameServer.Session.GetActiveLobbyMembers().Length)
		{
			yield return null;
		}
		yield break;
	}
}
