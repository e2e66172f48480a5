/*
 * Tints every child light, either by adding a color or by blending toward a shift color. Init
 * applies the red shift only when the dungeon's ship config enables it.
 */
using UnityEngine;

public class CleanLight : RoomLight
{
	private bool useAdditive;

	private Light[] lights;

	private Color organicColorShift = new Color(1f, 0f, 0f, 0f);

	private float organicColorShiftFactor = 0.3f;

	private Color organicColorAdditive = Color.black;

	public void Init()
	{
		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
		if (dungeon != null && dungeon.ShipConfig.UseLightColorShift)
		{
			ApplyColor(organicColorShift, organicColorShiftFactor, useAdditive, organicColorAdditive);
		}
	}

	/// <summary>
	/// Child lights are cached on the first call. Each call blends again, so white lerped 0.3
	/// toward (1,0,0,0) gives (1,0.7,0.7,0.7), and repeated calls compound.
	/// </summary>
	public void ApplyColor(Color colorShift, float shiftFactor, bool useAdditive, Color colorAdditive)
	{
		if (lights == null)
		{
			lights = GetComponentsInChildren<Light>();
		}
		for (int i = 0; i < lights.Length; i++)
		{
			if (useAdditive)
			{
				lights[i].color += colorAdditive;
			}
			else
			{
				lights[i].color = Color.Lerp(lights[i].color, colorShift, shiftFactor);
			}
		}
	}
}
