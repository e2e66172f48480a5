using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

public class DustFactoryPanel : PopupMenuPanelRoom
{
	[SerializeField]
	private AgePrimitiveLabel industryCostLabel;

	private DustFactory dustFactory;
	private IInputService inputManager;

	private DustFactory DustFactory
	{
		get
		{
			return dustFactory;
		}
		// Moves the death subscription from the old factory to the new one, so only the current
		// factory's death closes the panel. Assign through this property, not the field.
		set
		{
			if (dustFactory != null)
			{
				dustFactory.HealthCpnt.OnDeath -= this.OnDustFactoryDeath;
			}

			dustFactory = value;

			if (dustFactory != null)
			{
				dustFactory.HealthCpnt.OnDeath += this.OnDustFactoryDeath;
			}
		}
	}

	protected override Room GetRoom()
	{
		// Needs a current factory; ClosePanel clears it.
		return this.dustFactory.RoomElement.ParentRoom;
	}

	public void Display(DustFactory dustFactory)
	{
		Diagnostics.Assert(dustFactory != null);

		this.DustFactory = dustFactory;

		DialogPanel dialogPanel = SingletonManager.Get<DialogPanel>();
		// Focuses on the room centre for gamepad users, with the dialog shown 150 units below the
		// factory.
		dialogPanel.Display(AgeLocalizer.Instance.LocalizeString("%DustFactoryActivationDialog"), this.DustFactory.transform, new Vector2(0f, -150f), this.GetRoom().CenterPosition);
		GetComponent<GameToScreenPositionSync>().GameEntityTfm = this.DustFactory.transform;

		this.ShowWhenFinishedHiding();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();

		float industryCost = GameConfig.GetGameConfig().DustFactoryActivationIndustryCost;
		industryCostLabel.Text = industryCost.ToString();

		// Red only when the player cannot afford it; exactly enough stock counts as affordable.
		if (Player.LocalPlayer.IndustryStock < industryCost)
			industryCostLabel.TintColor = Color.red;
		else
			industryCostLabel.TintColor = Color.green;
	}
	
	protected override IEnumerator OnShow(params object[] parameters)
    {
		yield return base.OnShow(parameters);

		// Subscribed per show and removed in OnHide, so refreshes happen only while visible.
		gameEventManager.OnDungeonFIDSChanged += this.OnDungeonFIDSChanged;

        this.RefreshContent();
    }

	protected override IEnumerator OnHide(bool instant)
	{
		GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;
		gameEventManager.OnDungeonFIDSChanged -= this.OnDungeonFIDSChanged;

		yield return base.OnHide(instant);

		// Unregistered only after the base hide has finished.
		PopupMenuPanel.UnregisterPopupMenuPanel(this);
	}

	private void OnActivateButtonClick()
    {
		// Activating hides without ending the interaction or clearing DustFactory; only ClosePanel
		// does both.
		dustFactory.Activate();

		this.Hide();
		SingletonManager.Get<DialogPanel>().Hide();
    }

	private void OnIgnoreButtonClick()
    {
		this.ClosePanel();
    }

	private void OnDustFactoryDeath(ulong attackerOwnerPlayerID = 0)
	{
		this.ClosePanel();
	}

	private void OnDungeonFIDSChanged()
	{
		this.RefreshContent();
	}

	public override void ClosePanel()
	{
		if (this.DustFactory != null)
		{
			this.DustFactory.EndInteraction();
			this.DustFactory = null;
		}

		base.ClosePanel();
		SingletonManager.Get<DialogPanel>().Hide();
	}

	public override void OnEscapeBehavior()
	{
		this.ClosePanel();
	}

	void Update()
	{
		if (!this.IsVisible)
			return;

		if (this.inputManager == null)
			this.inputManager = Cyrotor.Unity.Framework.Services.GetService<IInputService>();

		// While visible, the Fire control activates just like the button.
		if (this.inputManager.GetControlDown(Control.Fire))
			this.OnActivateButtonClick();
	}
}
