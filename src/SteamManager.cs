/*
 * Exposes the framework's Steam manager under a global-namespace name without adding members.
 */
using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Steam;
using UnityEngine;

[Serializable]
public class SteamManager : Cyrotor.Unity.Steam.SteamManager { }
