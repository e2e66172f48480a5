/*
 * Lists simulation effects in a panel. PanelFeatureEffects_DescriptorProvider parses the context's
 * descriptors into EffectDescription items and hands them to GuiEffectMapper. The mapper stacks
 * one GuiEffectItem row per item and records the stacked height, and PanelFeatureEffects then
 * sizes the panel from that list and picks the title. OnLoad must run first, since it initializes
 * the mapper's refresh delegate and creates the parser used on show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiEffectItem : MonoBehaviour
{
	public AgePrimitiveLabel Value;

	/// <summary>
	/// Clears the text and height before setting new text; a null description leaves the row empty.
	/// </summary>
	public void SetContent(EffectDescription elementDescription)
	{
		this.Value.AgeTransform.Height = 0f;
		this.Value.Text = string.Empty;
		if (elementDescription != null)
		{
			this.Value.Text = elementDescription.ToString();
		}
	}
}
public class GuiEffectMapper : MonoBehaviour
{
	public AgeTransform EffectsList;

	public Transform EffectPrefab;

	public float HorizontalMargin = 8f;

	/// <summary>
	/// Running Y cursor for rows, reset at the start of each LoadEffects and copied to the list
	/// height at its end.
	/// </summary>
	protected float height;

	protected AgeTransform.RefreshTableItem<EffectDescription> refreshEffectMapperElementDelegate;

	public IGuiService GuiService { get; set; }

	public void Initialize(IGuiService guiService)
	{
		this.GuiService = guiService;
		this.refreshEffectMapperElementDelegate = new AgeTransform.RefreshTableItem<EffectDescription>(this.RefreshEffectMapperElement);
	}

	/// <summary>
	/// A null or empty list unloads instead, so the list height becomes 0, which
	/// PanelFeatureEffects reads as having no effects.
	/// </summary>
	public virtual void LoadEffects(List<EffectDescription> effectMapperElements)
	{
		if (effectMapperElements != null && effectMapperElements.Count > 0)
		{
			this.height = 0f;
			this.EffectsList.ReserveChildren(effectMapperElements.Count, this.EffectPrefab, "Item");
			this.EffectsList.RefreshChildrenIList<EffectDescription>(effectMapperElements, this.refreshEffectMapperElementDelegate, true, false);
			this.EffectsList.Height = this.height;
		}
		else
		{
			this.UnloadEffects();
		}
	}

	/// <summary>
	/// Rows are not removed here; they are made fully transparent.
	/// </summary>
	public void UnloadEffects()
	{
		this.EffectsList.Height = 0f;
		List<AgeTransform> children = this.EffectsList.GetChildren();
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Alpha = 0f;
		}
	}

	public void ParseTooltipEffects(GuiElement guiElement)
	{
	}

	protected virtual void RefreshEffectMapperElement(AgeTransform tableitem, EffectDescription elementDescription, int index)
	{
		GuiEffectItem effectItem = tableitem.GetComponent<GuiEffectItem>();
		effectItem.SetContent(elementDescription);
		// Rows are stacked at the cursor and offset horizontally by HorizontalMargin.
		effectItem.Value.AgeTransform.X = this.HorizontalMargin;
		effectItem.Value.AgeTransform.Y = this.height;
		this.height += effectItem.Value.AgeTransform.Height;
		// Odd heights are rounded up to the next even number when the cursor advances. For a
		// 15-pixel row, floor(7.5) = 7 and 14 ≠ 15, so the cursor moves by 16, which keeps every
		// row on an even Y when heights are whole numbers.
		float halfHeight = Mathf.Floor(effectItem.Value.AgeTransform.Height * 0.5f);
		if (halfHeight * 2f != effectItem.Value.AgeTransform.Height)
		{
			this.height += 1f;
		}
	}
}
public class PanelFeatureEffects : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public GuiEffectMapper EffectMapper;

	/// <summary>
	/// Created in OnLoad and used by subclasses to turn descriptors into effect descriptions.
	/// </summary>
	protected SimulationEffectParser simulationEffectParser;

	/// <summary>
	/// Set true in OnLoad; the descriptor subclass sets it on each show from whether any effects
	/// were parsed.
	/// </summary>
	public bool DisplayTitle { get; set; }

	public override Cyrotor.StaticString InternalName
	{
		get
		{
			return "Effects";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.DisplayTitle = true;
		this.EffectMapper.Initialize(base.GuiService);
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        simulationEffectParser.GuiService = this.GuiService;
        this.simulationEffectParser = simulationEffectParser;
		this.Enable();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The list's top margin gains or loses the title height only when the title's visibility
		// actually changes, so repeated shows do not shift it more than once.
		if (this.DisplayTitle && !this.Title.AgeTransform.Visible)
		{
			this.EffectMapper.EffectsList.PixelMarginTop += this.Title.AgeTransform.Height;
			this.Title.AgeTransform.Visible = true;
		}
		else if (!this.DisplayTitle && this.Title.AgeTransform.Visible)
		{
			this.EffectMapper.EffectsList.PixelMarginTop -= this.Title.AgeTransform.Height;
			this.Title.AgeTransform.Visible = false;
		}
		// The panel height sums the list's offsets, margins and stacked height, so the list must
		// already be loaded when this runs; the descriptor subclass loads it before calling here.
		base.AgeTransform.Height = this.EffectMapper.EffectsList.PixelOffsetTop + this.EffectMapper.EffectsList.PixelMarginTop + this.EffectMapper.EffectsList.Height + this.EffectMapper.EffectsList.PixelMarginBottom + this.EffectMapper.EffectsList.PixelOffsetBottom;
		// An empty list (height 0) switches the title to the no-effects text.
		if (this.EffectMapper.EffectsList.Height == 0f)
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureNoEffectsTitle");
		}
		else
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsTitle");
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}
public class PanelFeatureEffects_DescriptorProvider : PanelFeatureEffects
{
	private List<EffectDescription> simulationEffectMapperElements = new List<EffectDescription>();

	protected override IEnumerator OnShow(params object[] parameters)
	{
		IDescriptorEffectProvider effectProvider = this.context as IDescriptorEffectProvider;
		if (effectProvider != null)
		{
			// Each descriptor yields one parsed entry. The list is loaded into the mapper before
			// base.OnShow so the panel height uses the new rows.
			this.simulationEffectMapperElements.Clear();
            System.Collections.Generic.IEnumerable<SimulationDescriptor> effectDescriptors = effectProvider.GetDescriptors();
            foreach (SimulationDescriptor descriptor in effectDescriptors)
            {
                EffectDescription effectDescription = this.simulationEffectParser.Parse(descriptor);
                this.simulationEffectMapperElements.Add(effectDescription);
            }
		}
		// The title is shown only when at least one entry exists.
		this.DisplayTitle = (this.simulationEffectMapperElements.Count > 0);
		this.EffectMapper.LoadEffects(this.simulationEffectMapperElements);
		yield return base.OnShow(parameters);
		yield break;
	}
}
public class SimulationEffectParser : Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser
{
    public SimulationEffectParser()
    {
    }
}
