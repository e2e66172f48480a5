// Replacement for the framework's Age GUI library: modifiers, animations that start, repeat and complete on real time (their drawing is plain).
using UnityEngine;

public class AgeModifier : MonoBehaviour
{
	public float Duration;

	public bool Repeating;

	private bool started;

	private float startTime;

	public AgeTransform AgeTransform
	{
		get
		{
			return AgeUtils.Require<AgeTransform>(this);
		}
	}

	public void StartAnimation()
	{
		this.started = true;
		this.startTime = Time.realtimeSinceStartup;
	}

	public bool IsStarted()
	{
		return this.started;
	}

	public bool IsComplete()
	{
		return this.started && !this.Repeating && Time.realtimeSinceStartup - this.startTime >= this.Duration;
	}

	public void Reset()
	{
		this.started = false;
	}
}

public class AgeModifierAlpha : AgeModifier
{
	public float StartAlpha;
}

public class AgeModifierColor : AgeModifier
{
	public Color StartColor;

	public Color EndColor;
}

public class AgeModifierColorSwitch : AgeModifier
{
	public Color NormalColor;

	public Color HoverColor;

	public Color OnColor;

	public Color HoverOnColor;

	public bool TimeScaleDependant;
}

public class AgeModifierImageSwitch : AgeModifier
{
	public Texture2D NormalImage;

	public Texture2D HoverImage;

	public Texture2D OnImage;

	public Texture2D HoverOnImage;
}

public class AgeModifierPosition : AgeModifier
{
	public float StartY;

	public float EndY;
}

public class AgeModifierScale : AgeModifier
{
}

public class AgeModifierSector : AgeModifier
{
	public float StartMinAngle;
}

public class AgeModifierTypewriter : AgeModifier
{
}
