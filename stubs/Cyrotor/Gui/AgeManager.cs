// Replacement for the framework's Age GUI library: the GUI root (focus, the control under the mouse, cursor, textures), its utilities, localizer, tooltips and enums.
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

// Linear is not the default (first) value: GameCameraManager's zoom keeps the default type until its first zoom out, and only a type other than Linear leaves its starting scale as set.
public enum LerpType
{
	EaseInEaseOut,
	Linear,
	Log,
	OverSpeed,
	Smoothed,
}

public enum AgeTooltipAnchorMode
{
	BottomCenter_BottomCenter,
	DOWN_MIDDLE,
	Elbow,
	LEFT_CENTER,
}

public class AgeManager : MonoBehaviour
{
	public bool ForceCursorPosition;

	public Vector2 ForcedCursorPosition;

	private AgeControlTextField focusedControl;

	private static AgeTransform pointedElement;

	public static AgeManager Instance { get; private set; }

	public static bool IsMouseCovered { get; private set; }

	// The tooltip of the GUI element that the mouse rests on, while the element shows.
	public static AgeTooltip PointedTooltip
	{
		get
		{
			return AgeManager.IsShown(AgeManager.pointedElement) ? AgeManager.pointedElement.GetComponent<AgeTooltip>() : null;
		}
	}

	public static float LastRealtimeSinceStartup { get; private set; }

	public AgeControlTextField FocusedControl
	{
		get
		{
			return this.focusedControl;
		}
		set
		{
			if (this.focusedControl != value)
			{
				if (this.focusedControl != null)
				{
					this.focusedControl.FocusLoss();
				}
				this.focusedControl = value;
				if (value != null)
				{
					value.FocusGain();
				}
			}
		}
	}

	public Texture2D FindDynamicTexture(string texturePath, bool flag)
	{
		return Resources.Load<Texture2D>(texturePath);
	}

	// The mouse goes onto a GUI element (null: onto the game world); over a shown element it is covered.
	public static void PointAt(AgeTransform element)
	{
		AgeManager.pointedElement = element;
		AgeManager.IsMouseCovered = AgeManager.IsShown(element);
	}

	private static bool IsShown(AgeTransform element)
	{
		if (element == null || !element.gameObject.activeInHierarchy)
		{
			return false;
		}
		for (Transform transform = element.transform; transform != null; transform = transform.parent)
		{
			AgeTransform ageTransform = transform.GetComponent<AgeTransform>();
			if (ageTransform != null && !ageTransform.Visible)
			{
				return false;
			}
		}
		return true;
	}

	public void SwitchHighDefinition(bool value)
	{
		AgeUtils.HighDefinition = value;
	}

	protected void Awake()
	{
		AgeManager.Instance = this;
	}

	protected void LateUpdate()
	{
		if (this.focusedControl != null && Input.anyKeyDown)
		{
			this.focusedControl.KeyDown();
		}
		AgeManager.LastRealtimeSinceStartup = Time.realtimeSinceStartup;
		AgeManager.IsMouseCovered = AgeManager.IsShown(AgeManager.pointedElement);
	}
}

public class AgeRenderer : MonoBehaviour
{
}

public static class AgeUtils
{
	public static bool HighDefinition { get; set; }

	public static float CurrentUpscaleFactor()
	{
		return AgeUtils.HighDefinition ? 1.5f : 1f;
	}

	public static void ColorToHexaKey(Color color, out string hexColor)
	{
		hexColor = string.Format("#{0:X2}{1:X2}{2:X2}#", AgeUtils.ToByte(color.r), AgeUtils.ToByte(color.g), AgeUtils.ToByte(color.b));
	}

	internal static T Require<T>(Component owner) where T : Component
	{
		T component = owner.GetComponent<T>();
		return (component != null) ? component : owner.gameObject.AddComponent<T>();
	}

	private static int ToByte(float channel)
	{
		return (int)(Mathf.Clamp(channel, 0f, 1f) * 255f + 0.5f);
	}
}

public class AgeLocalizer
{
	private static AgeLocalizer instance;

	public static AgeLocalizer Instance
	{
		get
		{
			if (AgeLocalizer.instance == null)
			{
				AgeLocalizer.instance = new AgeLocalizer();
			}
			return AgeLocalizer.instance;
		}
	}

	public string LocalizeString(string key)
	{
		return this.LocalizeStringDefaults(key, key);
	}

	public string LocalizeStringDefaults(string key, string defaultValue = null)
	{
		ILocalizationService localizationService = Services.GetService<ILocalizationService>();
		string value = (localizationService != null && !string.IsNullOrEmpty(key)) ? localizationService.LocalizeString(key) : key;
		return (value != key) ? value : defaultValue;
	}
}

public class AgeTooltip : MonoBehaviour
{
	public AgeTransform Anchor;

	public AgeTooltipAnchorMode AnchorMode;

	public string Class;

	public string Content;

	public object ClientData;

	public static string ParseEffectString(string key, SimulationObject simulationObject)
	{
		const string ValueTag = "$Value_";
		string text = AgeLocalizer.Instance.LocalizeString(key);
		int start = text.IndexOf(ValueTag);
		while (simulationObject != null && start >= 0)
		{
			int end = start + ValueTag.Length;
			while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
			{
				end++;
			}
			string propertyName = text.Substring(start + ValueTag.Length, end - start - ValueTag.Length);
			text = text.Substring(0, start) + simulationObject.GetPropertyValue(propertyName) + text.Substring(end);
			start = text.IndexOf(ValueTag);
		}
		return text;
	}
}
