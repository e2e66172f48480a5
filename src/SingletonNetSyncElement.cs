/*
 * Net sync element for an object carrying a Singleton component, with RPCs keyed by the
 * singleton's runtime type name. Name-based sends build "<type>_<rpc>", parse it into the
 * SingletonRPC enum and send its integer value through the network manager's singleton proxy.
 * GetRPCDataFromID turns a received ID back into names and caches the split in static tables
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class SingletonNetSyncElement : NetSyncElement
{
	/// <summary>
	/// Set in Awake from the Singleton component's instance type; the name-based sends use it in
	/// place of their Type argument.
	/// </summary>
	private string singletonTypeStr;

	private static readonly char RPC_TYPE_NAME_SEPARATOR = '_';
	private static Dictionary<int, string> rpcTypeNameByID = new Dictionary<int, string>();
	private static Dictionary<int, StaticString> rpcNameByID = new Dictionary<int, StaticString>();

	#region Static methods

	private static SingletonRPC GetRPC(string singletonTypeStr, string rpcName)
	{
		// For type Foo and RPC Bar this gives "Foo_Bar", which must match an enum member name.
		string rpc = string.Format("{0}{1}{2}", singletonTypeStr, RPC_TYPE_NAME_SEPARATOR, rpcName);

		SingletonRPC result;
		try
		{
			result = rpc.ToEnum<SingletonRPC>();
		}
		catch (Exception)
		{
			Diagnostics.LogError("SingletonRPC.{0} not defined!", rpc);
			// An unknown name is logged, and INVALID is returned and still sent by the caller.
			return SingletonRPC.INVALID;
		}

		return result;
	}

	public static void GetRPCDataFromID(int rpcID, out string typeName, out StaticString rpcName)
	{
		SingletonRPC rpc = rpcID.ToEnum<SingletonRPC>();
		if (!rpcTypeNameByID.ContainsKey(rpcID))
		{
			// A member named Foo_Bar gives type name "Foo" and RPC name "RPC_Bar"; only the first
			// two pieces of the split are used.
			string[] rpcSplitted = rpc.ToString().Split(RPC_TYPE_NAME_SEPARATOR);
			typeName = rpcSplitted[0];
			rpcName = new StaticString(string.Format("RPC_{0}", rpcSplitted[1]));

			// Both tables are filled together, so checking one key covers both.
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

	public override void SendRPCToAll(Type type, string rpcName, params object[] args)
	{
		SendRPCToAll(GetRPC(singletonTypeStr, rpcName), args);
	}
	public void SendRPCToAll(SingletonRPC rpc, params object[] args)
	{
	    this.gameNetManager.SendRPCToAll(RPCProxyName.Singleton_RPC, (int)rpc, args);
	}

	public override void SendUnreliableRPCToAll(Type type, string rpcName, params object[] args)
	{
		SendUnreliableRPCToAll(GetRPC(singletonTypeStr, rpcName), args);
	}
	public void SendUnreliableRPCToAll(SingletonRPC rpc, params object[] args)
	{
        this.gameNetManager.SendUnreliableRPCToAll(RPCProxyName.Singleton_RPC, (int)rpc, args);
	}

	public override void SendRPCToOthers(Type type, string rpcName, params object[] args)
	{
		SendRPCToOthers(GetRPC(singletonTypeStr, rpcName), args);
	}
	public void SendRPCToOthers(SingletonRPC rpc, params object[] args)
	{
        this.gameNetManager.SendRPCToOthers(RPCProxyName.Singleton_RPC, (int)rpc, args);
	}

	public override void SendUnreliableRPCToOthers(Type type, string rpcName, params object[] args)
	{
		SendUnreliableRPCToOthers(GetRPC(singletonTypeStr, rpcName), args);
	}
	public void SendUnreliableRPCToOthers(SingletonRPC rpc, params object[] args)
	{
        this.gameNetManager.SendUnreliableRPCToOthers(RPCProxyName.Singleton_RPC, (int)rpc, args);
	}

	public override void SendRPCToServer(Type type, string rpcName, params object[] args)
	{
		SendRPCToServer(GetRPC(singletonTypeStr, rpcName), args);
	}
	public void SendRPCToServer(SingletonRPC rpc, params object[] args)
	{
        this.gameNetManager.SendRPCToServer(RPCProxyName.Singleton_RPC, (int)rpc, args);
	}

	public override void SendRPCToPlayer(Type type, ulong playerID, string rpcName, params object[] args)
	{
		SendRPCToPlayer(playerID, GetRPC(singletonTypeStr, rpcName), args);
	}
	public void SendRPCToPlayer(ulong playerID, SingletonRPC rpc, params object[] args)
	{
        this.gameNetManager.SendRPCToPlayer(playerID, RPCProxyName.Singleton_RPC, (int)rpc, args);
	}

	protected override void Awake()
	{
		base.Awake();

		Singleton rootSingleton = GetComponent<Singleton>();
		// The Singleton component and its Instance must exist when Awake runs; the type's ToString
		// text becomes the RPC prefix.
		singletonTypeStr = rootSingleton.Instance.GetType().ToString();
	}
}
