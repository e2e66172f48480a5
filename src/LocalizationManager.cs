/*
 * Serializable subclass of the library localization manager, with no members of its own.
 */
using System;
using UnityEngine;

[Serializable]
public class LocalizationManager : Cyrotor.Unity.Localization.LocalizationManager
{
	public LocalizationManager()
	{
	}
}
