// The host's part (a stand-in for the Unity player): the console's first scene, started with --xbox-one (the Xbox One managers, the intro video, the pad check, the sign-in prompt).
using System;
using System.Collections.Generic;
using Cyrotor.Unity.XboxOne;
using UnityEngine;

namespace UnityPlayer
{
	public static partial class Scene
	{
		// The console's platform, user and match-making service and its networking stand for the Steam ones; the Xbox game control manager joins the others.
		private static void XboxManagers(List<Type> managers)
		{
			managers[0] = typeof(XboxOneManager);
			managers[1] = typeof(XboxOneNetworkingManager);
			managers.Remove(typeof(Cyrotor.Unity.Steam.SteamMatchMakingManager));
			managers.Add(typeof(XboxGameControlManager));
		}

		// The console plays with the pad; the intro video plays before the managers start; the sign-in prompt's label is the button that ends it, selectable with the pad.
		private static void Xbox(Dictionary<Type, Component> scene)
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue(InputManager.EnableXBoxControllerRegistryPath, true);
			Component movie = scene[typeof(XboxMoviePanel)];
			movie.transform.SetParent(null);
			movie.gameObject.AddComponent<AgePrimitiveMovie>();
			XboxMainMenuPanel signIn = (XboxMainMenuPanel)scene[typeof(XboxMainMenuPanel)];
			AgeControlButton start = signIn.preMenuLabel.gameObject.AddComponent<AgeControlButton>();
			start.OnActivateObject = signIn.gameObject;
			start.OnActivateMethod = "EndOfFirstPrompt";
			start.AgeTransform.Y = -40f;
			start.AgeTransform.Height = 30f;
			Scene.Set(Scene.PadSelectable<AGESelectable>(start.gameObject, SelectionCategory.MainMenu), "monitorVisibilityChanges", true);
			Scene.Set(Scene.PadCategorySetter(signIn.gameObject, SelectionCategory.MainMenu), "revertCategoryOnHide", false);
			// A requester takes the pad's selection while it shows, so that A answers it and not the menu under it.
			Scene.PadCategorySetter(scene[typeof(RequesterPanel)].gameObject, SelectionCategory.RequesterPanel);
		}
	}
}
