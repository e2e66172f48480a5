// Replacement for the framework's Age GUI library: primitives (labels keep their text, images their texture; fonts and movies are plain).
using System.Collections.Generic;
using UnityEngine;

public class AgeFont
{
	public float LineHeight = 16f;

	private const float CharacterWidth = 8f;

	public float ComputeTextWidth(string text, bool option1 = false, bool option2 = false)
	{
		return (text ?? string.Empty).Length * AgeFont.CharacterWidth;
	}
}

public class AgePrimitive : MonoBehaviour
{
	public Color TintColor = Color.white;

	public AgeTransform AgeTransform
	{
		get
		{
			return AgeUtils.Require<AgeTransform>(this);
		}
	}
}

public class AgePrimitiveLabel : AgePrimitive
{
	[SerializeField]
	private string text = string.Empty;

	private AgeFont font;

	public string Text
	{
		get
		{
			return this.text;
		}
		set
		{
			this.ForceText((value != null && value.StartsWith("%")) ? AgeLocalizer.Instance.LocalizeString(value) : value);
		}
	}

	public List<string> TextLines { get; private set; } = new List<string>();

	public AgeFont Font
	{
		get
		{
			if (this.font == null)
			{
				this.font = new AgeFont();
			}
			return this.font;
		}
	}

	public void ForceText(string text)
	{
		this.text = text ?? string.Empty;
		this.ComputeText();
	}

	public void ComputeText()
	{
		this.TextLines = new List<string>(this.text.Split('\n'));
	}

	protected virtual void Awake()
	{
		this.Text = this.text;
	}
}

public class AgePrimitiveImage : AgePrimitive
{
	public Texture2D Image;
}

public class AgePrimitiveMovie : AgePrimitive
{
	public string MovieName;

	public void PlayMovie()
	{
	}

	public void StopMovie()
	{
	}
}
