/*
 * Popup tied to one cryo capsule in the dungeon. It shows the activation industry cost in red or
 * green depending on whether the local player can afford it. Display binds the capsule, shows a
 * dialog and the panel, and makes the panel follow the capsule on screen. Activating, by button or
 * by the Validation control, calls Activate. Ignoring, pressing escape or the capsule's death goes
 * through ClosePanel, which ends the interaction and unbinds the capsule.
 */
namespace GameUI.Scripts
{
    using System.Collections;
    using Cyrotor.Unity.Framework;
    using UnityEngine;

    public class CryoCapsulePanel : PopupMenuPanelRoom
    {
        #region Fields

        [SerializeField]
        private AgePrimitiveLabel industryCostLabel;

        private CryoCapsule cryoCapsule;

        private IInputService inputManager;

        #endregion

        /// <summary>
        /// The setter moves the death subscription from the previous capsule to the new one, so
        /// only the bound capsule can close the panel by dying.
        /// </summary>
        private CryoCapsule CryoCapsule
        {
            get { return cryoCapsule; }
            set
            {
                if(cryoCapsule != null)
                {
                    cryoCapsule.HealthCpnt.OnDeath -= OnCryoCapsuleDeath;
                }
                cryoCapsule = value;
                if(cryoCapsule != null)
                {
                    cryoCapsule.HealthCpnt.OnDeath += OnCryoCapsuleDeath;
                }
            }
        }

        protected override Room GetRoom()
        {
            // Needs a bound capsule; after ClosePanel sets it to null, this cannot be called.
            return this.cryoCapsule.RoomElement.ParentRoom;
        }

        public void Display(CryoCapsule cryoCapsule)
        {
            this.CryoCapsule = cryoCapsule;
            DialogPanel dialogPanel = SingletonManager.Get<DialogPanel>();
            // The dialog is placed 170 units below the capsule's transform, in the same units as
            // the Vector2 offset.
            dialogPanel.Display(AgeLocalizer.Instance.LocalizeString("%CryoCapsuleActivationDialog"), this.CryoCapsule.transform, new Vector2(0.0f, -170f), this.GetRoom().CenterPosition, -1f);
            this.GetComponent<GameToScreenPositionSync>().GameEntityTfm = this.CryoCapsule.transform;
            this.ShowWhenFinishedHiding();
        }

        public override void RefreshContent()
        {
            base.RefreshContent();

            float cost = GameConfig.GetGameConfig().CryoCapsuleActivationIndustryCost;
            this.industryCostLabel.Text = cost.ToString();
            // Example: cost 50 with a stock of 40 shows red; a stock of 50 or more shows green.
            if (Player.LocalPlayer.IndustryStock < cost)
            {
                industryCostLabel.TintColor = Color.red;
            }
            else
            {
                industryCostLabel.TintColor = Color.green;
            }
        }

        protected override IEnumerator OnShow(params object[] parameters)
        {
            yield return base.OnShow(parameters);
            this.gameEventManager.OnDungeonFIDSChanged += new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
            this.RefreshContent();
        }

        protected override IEnumerator OnHide(bool instant)
        {
            this.GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;
            this.gameEventManager.OnDungeonFIDSChanged -= new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
            yield return base.OnHide(instant);
            // The panel unregisters only after the base hide has finished.
            PopupMenuPanel.UnregisterPopupMenuPanel(this);
        }

        #region Methods

        private void OnActivateButtonClick()
        {
            // The panel and dialog are hidden directly rather than through ClosePanel, so
            // EndInteraction is not called on this path.
            this.CryoCapsule.Activate();
            this.Hide(false);
            SingletonManager.Get<DialogPanel>().Hide(true);
        }

        private void OnIgnoreButtonClick()
        {
            this.ClosePanel();
        }

        private void OnCryoCapsuleDeath(ulong attackerOwnerPlayerID = 0)
        {
            this.ClosePanel();
        }

        private void OnDungeonFIDSChanged()
        {
            this.RefreshContent();
        }

        public override void ClosePanel()
        {
            base.ClosePanel();
            if (this.CryoCapsule != null)
            {
                this.CryoCapsule.EndInteraction();
                // Setting the property to null also removes the death handler from this capsule.
                this.CryoCapsule = null;
            }
            SingletonManager.Get<DialogPanel>().Hide(false);
        }

        public override void OnEscapeBehavior()
        {
            this.ClosePanel();
        }

        void Update()
        {
            if(!this.IsVisible)
            {
                return;
            }
            // The input service is fetched on the first visible frame and then kept.
            if (this.inputManager == null)
            {
                this.inputManager = Services.GetService<IInputService>();
            }

            if(this.inputManager.GetControlDown(global::Control.Validation))
            {
                this.OnActivateButtonClick();
            }
        }
        #endregion
    }

}
