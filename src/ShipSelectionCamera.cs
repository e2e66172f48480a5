/*
 * Keeps a camera's orthographic size in step with the game resolution and holds ship sprite
 * animations that can be looked up by game object name. Start waits frame by frame until the
 * resolution service exists, applies the current resolution and then listens for changes.
 * OnDestroy removes that listener.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class ShipSelectionCamera : MonoBehaviour
{
	
	
	public Camera Camera { get; private set; }
	
	
	public SpriteAnimationRuntime2[] ShipAnimations
	{
		get
		{
			return this.shipAnimations;
		}
	}
	
	
	public SpriteAnimationRuntime2 GetShipAnimation(StaticString shipName)
	{
		// The name lookup is built from the array on the first call and cached. Dictionary.Add
		// throws if two animations share a game object name, and an unknown name logs an error and
		// returns null.
		if (this.shipAnimationsByName == null)
		{
			this.shipAnimationsByName = new Dictionary<StaticString, SpriteAnimationRuntime2>();
			for (int i = 0; i < this.shipAnimations.Length; i++)
			{
				SpriteAnimationRuntime2 spriteAnimationRuntime = this.shipAnimations[i];
				this.shipAnimationsByName.Add(spriteAnimationRuntime.gameObject.name, spriteAnimationRuntime);
			}
		}
		SpriteAnimationRuntime2 result;
		if (this.shipAnimationsByName.TryGetValue(shipName, out result))
		{
			return result;
		}
		Diagnostics.LogError("No \"{0}\" ship animation found!", new object[]
		{
			shipName
		});
		return null;
	}
	
	
	private void Awake()
	{
		this.Camera = base.GetComponent<Camera>();
	}
	
	
	private IEnumerator Start()
	{
		this.gameResolutionManager = Services.GetService<IGameResolutionService>();
		while (this.gameResolutionManager == null)
		{
			yield return null;
			this.gameResolutionManager = Services.GetService<IGameResolutionService>();
		}
		this.ApplyCurrentGameResolution();
		this.gameResolutionManager.OnGameResolutionChanged += this.OnGameResolutionChanged;
		yield break;
	}
	
	
	private void OnDestroy()
	{
		// Null when the object is destroyed before Start found the service, in which case there is
		// nothing to unsubscribe.
		if (this.gameResolutionManager != null)
		{
			this.gameResolutionManager.OnGameResolutionChanged -= this.OnGameResolutionChanged;
		}
	}
	
	
	private void OnGameResolutionChanged()
	{
		this.ApplyCurrentGameResolution();
	}
	
	
	private void ApplyCurrentGameResolution()
	{
		GameResolution currentGameResolution = this.gameResolutionManager.CurrentGameResolution;
		// Half the screen height divided by zoom; a 1080-pixel height with zoom 2 gives an
		// orthographic size of 270.
		this.Camera.orthographicSize = (float)currentGameResolution.ScreenResolution.Height / 2f / this.zoom;
	}
	
	
	[SerializeField]
	private float zoom;
	
	
	[SerializeField]
	private SpriteAnimationRuntime2[] shipAnimations;
	
	
	private IGameResolutionService gameResolutionManager;
	
	
	private Dictionary<StaticString, SpriteAnimationRuntime2> shipAnimationsByName;
}
