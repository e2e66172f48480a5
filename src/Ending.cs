/*
 * Plays the end-of-run scene. Show swaps in a fresh copy of the ending prefab under this object,
 * fills its hero slots with the surviving lift heroes, moves rendering to the scene's own camera
 * and replaces the lift sound with the ending sound. Hide stops that sound, closes the panel and
 * destroys the instance, and Terminate does the same and then shows the victory panel.
 */
using System;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Ending : MonoBehaviour
{
	[SerializeField]
	private GameObject endingPrefab;

	private GameObject currentEnding;

	private Lift lift;

	private IAudioEventService audioEventManager;

	private FMOD.Event endingSFX;

	public void Show()
	{
		if (this.currentEnding != null)
		{
			UnityEngine.Object.Destroy(this.currentEnding);
		}
		if (this.lift == null)
		{
			this.lift = SingletonManager.Get<Lift>(true);
		}
		if (this.audioEventManager == null)
		{
			this.audioEventManager = Services.GetService<IAudioEventService>();
		}
		SingletonManager.Get<EndLevelPanel>(true).Hide(false);
		this.currentEnding = (UnityEngine.Object.Instantiate(this.endingPrefab, base.transform.position, base.transform.rotation) as GameObject);
		this.currentEnding.transform.parent = base.transform;
		// Child components are gathered after instantiation so that the new prefab's slots and
		// camera are included.
		EndingHero[] endingHeroes = base.GetComponentsInChildren<EndingHero>();
		Camera endingCamera = base.GetComponentInChildren<Camera>();
		// This changes the lift's own list, dropping dead heroes before binding: with 4 slots and
		// 2 survivors, slots 0 and 1 are bound and slots 2 and 3 are hidden.
		this.lift.WinningHeroes.RemoveAll((Hero hero) => Hero.DeadHeroes.Contains(hero));
		for (int i = 0; i < endingHeroes.Length; i++)
		{
			if (i < this.lift.WinningHeroes.Count)
			{
				endingHeroes[i].BindAndShow((string)this.lift.WinningHeroes[i].Config.Name);
			}
			else
			{
				endingHeroes[i].SpriteAnimation.Hide();
			}
		}
		SingletonManager.Get<EndingPanel>(true).Show(new object[0]);
		Services.GetService<IGameCameraService>().ActivateCamera(false);
		endingCamera.enabled = true;
		if (this.lift.LastLiftSFX != null)
		{
			this.audioEventManager.StopEvent(this.lift.LastLiftSFX, true, false);
		}
		this.endingSFX = this.audioEventManager.Play2DEvent("Master/Events/Ending_Scene");
	}

	public void Hide()
	{
		// Only Show assigns audioEventManager, and Show is also what sets endingSFX.
		if (this.endingSFX != null)
		{
			this.audioEventManager.StopEvent(this.endingSFX, true, false);
		}
		SingletonManager.Get<EndingPanel>(true).Hide(false);
		UnityEngine.Object.Destroy(this.currentEnding);
	}

	public void Terminate()
	{
		if (this.currentEnding != null)
		{
			this.Hide();
			SingletonManager.Get<VictoryPanel>(true).Show(new object[0]);
		}
	}
}
