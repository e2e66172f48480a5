/*
 * Exposes the framework's Steam networking manager under a global-namespace name, unchanged.
 */
using System;
using Cyrotor.Unity.Steam;

[Serializable]
public class SteamNetworkingManager : Cyrotor.Unity.Steam.SteamNetworkingManager { }
