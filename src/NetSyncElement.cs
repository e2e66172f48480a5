/*
 * Abstract Unity component that tracks which network player owns a synchronized object and
 * declares the RPC send operations that subclasses route through the network manager. SetOwner
 * records the owner, works out a successor from the lobby's player order and, in multiplayer,
 * listens for players leaving. When the owner leaves, OnOwnerLeft fires, ownership passes to the
 * successor, and OnOwnerChanged fires. Awake must run before SetOwner, because it fetches the
 * network manager that the other methods use.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public abstract class NetSyncElement : MonoBehaviour
{
	public delegate void OwnerChangedHandler();
	public delegate void OwnerLeftHandler();

	public event OwnerChangedHandler OnOwnerChanged;
	public event OwnerLeftHandler OnOwnerLeft;

	protected GameNetworkManager gameNetManager;
	protected Session session;
	/// <summary>
	/// The player who takes over if the current owner leaves; it is set only in multiplayer
	/// sessions.
	/// </summary>
	public ulong NextOwnerPlayerID { get; private set; }
	public ulong OwnerPlayerID { get; private set; }

	public abstract void SendRPCToAll(Type type, string rpcName, params object[] args);

	public abstract void SendUnreliableRPCToAll(Type type, string rpcName, params object[] args);

	public abstract void SendRPCToOthers(Type type, string rpcName, params object[] args);

	public abstract void SendUnreliableRPCToOthers(Type type, string rpcName, params object[] args);

	public abstract void SendRPCToServer(Type type, string rpcName, params object[] args);

	public abstract void SendRPCToPlayer(Type type, ulong playerID, string rpcName, params object[] args);

	public virtual void SetOwner(ulong ownerPlayerID)
	{
		this.OwnerPlayerID = ownerPlayerID;

		if (gameNetManager.IsMultiplayerSession())
		{
			ulong[] players = gameNetManager.GetLobbyPlayerIDs();
			int index = Array.IndexOf(players, ownerPlayerID);
			// The successor wraps around the lobby list. With players [A, B, C] and owner C at
			// index 2, (2 + 1) % 3 = 0 gives A. An owner not in the list gives index -1, so the
			// first player is chosen.
			int nextIndex = (index + 1) % players.Length;
			this.NextOwnerPlayerID = players[nextIndex];
		}

		if (ownerPlayerID == gameNetManager.GetLocalPlayerID())
		{
			this.name += "[local]";
		}
		else
		{
			this.name = this.name.Replace("[local]", string.Empty);
		}

		if (gameNetManager.IsMultiplayerSession())
		{
			// Removing before adding keeps a single subscription when SetOwner runs more than
			// once.
			gameNetManager.OnPlayerLeft -= OnPlayerLeft;
			gameNetManager.OnPlayerLeft += OnPlayerLeft;
		}
	}

	public Player GetOwnerPlayer()
	{
        return Player.GetPlayerByID(this.OwnerPlayerID, true);
	}

	protected virtual void Awake()
	{
		// ulong.MaxValue means no owner has been assigned yet; IsOwnedByLocalPlayer treats it as
		// local.
		OwnerPlayerID = ulong.MaxValue;

		gameNetManager = SingletonManager.Get<GameNetworkManager>();
		if(gameNetManager.IsMultiplayerSession())
		{
            // Get the session manager service.
            var sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
            if (sessionService == null)
            {
                Cyrotor.Diagnostics.LogError("No session manager found!");
                return;
            }

            // Get the session.
            this.session = (Session)sessionService.Session;
            if (this.session == null)
            {
                Cyrotor.Diagnostics.LogError("No session found!");
                return;
            }
        }
	}

	private void Update()
	{
	}

	private void OnPlayerLeft(ulong playerID, StaticString playerLeftName)
	{
		if (playerID != OwnerPlayerID)
		{
			return;
		}

		if (OnOwnerLeft != null)
			OnOwnerLeft();

        // Goes through ChangeOwner so that OnOwnerChanged also fires.
        this.ChangeOwner(NextOwnerPlayerID);
	}

	public void ChangeOwner(ulong newOwnerPlayerID)
	{
		Diagnostics.Log("{0} > Changing owner from {1} to {2}", name, OwnerPlayerID, newOwnerPlayerID);
		// Reassigning the current owner is logged and ignored, so no event fires.
		if (newOwnerPlayerID == OwnerPlayerID)
		{
			Diagnostics.LogWarning(name + " > Already owned by net player #" + OwnerPlayerID);
			return;
		}

		SetOwner(newOwnerPlayerID);

		if (OnOwnerChanged != null)
			OnOwnerChanged();
	}

	public bool IsOwnedByLocalPlayer()
	{
		return gameNetManager.GetLocalPlayerID() == OwnerPlayerID || OwnerPlayerID == ulong.MaxValue;
	}

	public bool IsOwnedByServerPlayer()
	{
		return gameNetManager.GetServerPlayerID() == OwnerPlayerID;
	}

	private void OnDisable()
	{
		if (gameNetManager.IsMultiplayerSession())
			gameNetManager.OnPlayerLeft -= OnPlayerLeft;
	}
}
