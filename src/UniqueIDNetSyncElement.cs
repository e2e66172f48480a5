/*
 * Net sync element for objects identified by a UniqueID component, with RPCs keyed by the calling
 * Type's name plus the RPC name. Sends resolve that pair into the UniqueIDRPC enum and pass the
 * ID's category and value along with the enum's integer, so receivers can locate the object.
 * GetRPCDataFromID maps a received ID back to type and RPC names and caches them in static tables.
 * SetOwner also requests an ID for the new owner when none is assigned yet.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Unity adds a UniqueID when this component is added, so the GetComponent call in Awake finds one.
/// </summary>
[RequireComponent(typeof(UniqueID))]
public class UniqueIDNetSyncElement : NetSyncElement
{
	private UniqueID uniqueID;

	private static readonly char RPC_TYPE_NAME_SEPARATOR = '_';
	private static Dictionary<int, string> rpcTypeNameByID = new Dictionary<int, string>();
	private static Dictionary<int, StaticString> rpcNameByID = new Dictionary<int, StaticString>();

	#region Static methods

	private static UniqueIDRPC GetRPC(Type type, string rpcName)
	{
        // The prefix is the Type argument given by the caller, so type Foo with RPC Bar gives
        // "Foo_Bar".
        string rpc = string.Format("{0}{1}{2}", type.ToString(), RPC_TYPE_NAME_SEPARATOR, rpcName);
		
		UniqueIDRPC result;
		try
		{
			result = rpc.ToEnum<UniqueIDRPC>();
		}
		catch (Exception)
		{
			Diagnostics.LogError("UniqueIDRPC.{0} not defined!", rpc);
			// An unknown name is logged, and INVALID goes out in its place.
			return UniqueIDRPC.INVALID;
		}

		return result;
	}

	public static void GetRPCDataFromID(int rpcID, out string typeName, out StaticString rpcName)
	{
		UniqueIDRPC rpc = rpcID.ToEnum<UniqueIDRPC>();
		if (!rpcTypeNameByID.ContainsKey(rpcID))
		{
			// "Foo_Bar" becomes "Foo" and "RPC_Bar"; any further pieces of the split are ignored.
			string[] rpcSplitted = rpc.ToString().Split(RPC_TYPE_NAME_SEPARATOR);
			typeName = rpcSplitted[0];
			rpcName = new StaticString(string.Format("RPC_{0}", rpcSplitted[1]));

			rpcTypeNameByID.Add(rpcID, typeName);
			rpcNameByID.Add(rpcID, rpcName);
		}
		else
		{
			typeName = rpcTypeNameByID[rpcID];
			rpcName = rpcNameByID[rpcID];
		}
	}

	#endregion

	public override void SetOwner(ulong ownerPlayerID)
	{
		base.SetOwner(ownerPlayerID);
		
		// An ID of 0 means none is assigned yet. uniqueID is set in Awake, so SetOwner must be
		// called after it.
		if (uniqueID.ID == 0)
		{
			uniqueID.RequestUniqueIDForPlayer(ownerPlayerID);
		}
	}

	public override void SendRPCToAll(Type type, string rpcName, params object[] args)
	{
		SendRPCToAll(GetRPC(type, rpcName), args);
	}
	public void SendRPCToAll(UniqueIDRPC rpc, params object[] args)
	{
        // The category and ID travel ahead of the RPC value so the receiving side can find the
        // matching object.
        this.gameNetManager.SendRPCToAll(RPCProxyName.UniqueID_RPC, uniqueID.GetCategory(), uniqueID.ID, (int)rpc, args);
	}

	public override void SendUnreliableRPCToAll(Type type, string rpcName, params object[] args)
	{
		SendUnreliableRPCToAll(GetRPC(type, rpcName), args);
	}
	public void SendUnreliableRPCToAll(UniqueIDRPC rpc, params object[] args)
	{
        this.gameNetManager.SendUnreliableRPCToAll(RPCProxyName.UniqueID_RPC, uniqueID.GetCategory(), uniqueID.ID, (int)rpc, args);
	}

	public override void SendRPCToOthers(Type type, string rpcName, params object[] args)
	{
		SendRPCToOthers(GetRPC(type, rpcName), args);
	}
	public void SendRPCToOthers(UniqueIDRPC rpc, params object[] args)
	{
        this.gameNetManager.SendRPCToOthers(RPCProxyName.UniqueID_RPC, uniqueID.GetCategory(), uniqueID.ID, (int)rpc, args);
	}

	public override void SendUnreliableRPCToOthers(Type type, string rpcName, params object[] args)
	{
		SendUnreliableRPCToOthers(GetRPC(type, rpcName), args);
	}
	public void SendUnreliableRPCToOthers(UniqueIDRPC rpc, params object[] args)
	{
        this.gameNetManager.SendUnreliableRPCToOthers(RPCProxyName.UniqueID_RPC, uniqueID.GetCategory(), uniqueID.ID, (int)rpc, args);
	}

	public override void SendRPCToServer(Type type, string rpcName, params object[] args)
	{
		SendRPCToServer(GetRPC(type, rpcName), args);
	}
	public void SendRPCToServer(UniqueIDRPC rpc, params object[] args)
	{
        this.gameNetManager.SendRPCToServer(RPCProxyName.UniqueID_RPC, uniqueID.GetCategory(), uniqueID.ID, (int)rpc, args);
    }

	public override void SendRPCToPlayer(Type type, ulong playerID, string rpcName, params object[] args)
	{
		SendRPCToPlayer(playerID, GetRPC(type, rpcName), args);
	}
	public void SendRPCToPlayer(ulong playerID, UniqueIDRPC rpc, params object[] args)
	{
        this.gameNetManager.SendRPCToPlayer(playerID, RPCProxyName.UniqueID_RPC, uniqueID.GetCategory(), uniqueID.ID, (int)rpc, args);
    }

	protected override void Awake()
	{
		base.Awake();

		uniqueID = GetComponent<UniqueID>();
	}
}
