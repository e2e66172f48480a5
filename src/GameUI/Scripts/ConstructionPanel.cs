/*
 * Runs the dungeon's build menu as a row of four category buttons: the major module category and
 * three minor module categories. Opening a category turns construction on. The options table is
 * then refilled with the blueprints the dungeon has unlocked for that category, placed under the
 * button, with an info box beside the highlighted row. Picking a module switches to the build
 * cursor and hands the blueprint name to the game control service. Closing the category clears
 * that name and the cursor. Blueprint names the player has highlighted drive the "new" icons on
 * rows and buttons. The panel also switches module destruction mode, in a different way for
 * mouse/keyboard and for console.
 */
namespace GameUI.Scripts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Gui;
    using Cyrotor.Unity.View;
    using UnityEngine;
    using Cyrotor.Unity.Audio;
    using Cyrotor;

    public class ConstructionPanel : GuiPanel, IPopupMenuPanel
    {
        #region Fields
        [SerializeField]
        private AgeTransform constructionInfos;

        [SerializeField]
        private AgePrimitiveLabel moduleDescriptionLabel;

        [SerializeField]
        private ConstructionCategoryItem[] constructionCategoryItems;

        [SerializeField]
        private AgeTransform constructionOptionsTable;

        [SerializeField]
        private Transform constructionOptionPrefab;

        [SerializeField]
        private AgeTransform displayTransform;

        [SerializeField]
        private Texture2D buildCursorTexture;

        [SerializeField]
        private AgeControlToggle moduleDestructionToggle;

        [SerializeField]
        private Texture2D moduleDestructionCursorTexture;

        /// <summary>
        /// Built in OnLoad as major, support, offense, debuff. Entry i belongs to
        /// constructionCategoryItems[i], and SelectCategoryByIndex treats index 0 as the major
        /// category and every other index as minor.
        /// </summary>
        private List<ModuleCategory> moduleCategories;

        /// <summary>
        /// -1 while no category is open. It is set in OnLoad and UnselectCategoryByIndex, and read
        /// by RefreshContent to choose which blueprints to list.
        /// </summary>
        private int currentCategoryIndex;

        /// <summary>
        /// Position of the highlighted row among the visible rows of the options table, or -1 when
        /// none is highlighted. UpdateSelectedCategory resets it whenever a category opens.
        /// </summary>
        private int currentModuleIndex;

        private bool constructionActive;

        private IGuiService guiManager;

        private IGameControlService gameControlManager;

        private IGameEventService gameEventManager;

        private IInputService inputService;

        private SelectableManager selectableManager;

        /// <summary>
        /// Blueprint names the player has highlighted at least once; names are only ever added, in
        /// UpdateHighlightedModule. Any unlocked blueprint whose name is absent shows a new icon on
        /// its row and on its category button.
        /// </summary>
        private List<string> checkedModuleNames = new List<string>();
        #endregion

        #region Properties

        public bool ConstructionActive
        {
            get
            {
                return this.constructionActive;
            }
            private set
            {
                // Side effects run only on a real change, so setting the current value again plays
                // no sound and rebuilds nothing. This is also why the assignment in OnLoad does
                // nothing: the field already starts false.
                if (this.constructionActive != value)
                {
                    this.constructionActive = value;
                    this.constructionInfos.Visible = value;
                    this.constructionOptionsTable.StartAllModifiers(value, false);
                    // Turning off clears every category toggle, restores the default cursor and
                    // clears ConstructionBPName, so no blueprint stays armed once the menu closes.
                    if (!this.constructionActive)
                    {
                        for (int i = 0; i < this.constructionCategoryItems.Length; i++)
                        {
                            this.constructionCategoryItems[i].Toggle.State = false;
                        }
                        this.guiManager.SetDefaultCursor(null);
                        this.guiManager.ChangeCursorToDefault();
                        this.gameControlManager.ConstructionBPName = null;
                    }
                    else
                    {
                        // The field was already set to true above, so the RefreshContent reached
                        // through UpdateSelectedCategory takes its active branch and rebuilds the
                        // table for the current category.
                        this.UpdateSelectedCategory();
                        this.UpdateHighlightedModule();
                    }
                    IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
                    if (this.constructionActive)
                    {
                        audioEventService.Play2DEvent("Master/GUI/OpenActionMenu");
                    }
                    else
                    {
                        audioEventService.Play2DEvent("Master/GUI/CloseActionMenu");
                    }
                }
            }
        }

        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            this.guiManager = Services.GetService<IGuiService>();
            this.gameControlManager = Services.GetService<IGameControlService>();
            this.gameEventManager = Services.GetService<IGameEventService>();
            this.inputService = Services.GetService<IInputService>();
            this.selectableManager = SingletonManager.Get<SelectableManager>();

        }

        #endregion

        #region GuiPanel

        /// <summary>
        /// The new-icon flags on the buttons are updated every time. The options table is rebuilt
        /// only while a category is open: old rows are unbound, one row is reserved for each
        /// unlocked blueprint, each row is bound through RefreshConstructibleItem, and the rows are
        /// laid out.
        /// </summary>
        public override void RefreshContent()
        {
            base.RefreshContent();
            this.RefreshNewIconInCategoryItems();

            if (this.ConstructionActive)
            {
                this.UnbindConstructibleModuleItems();
                List<BluePrintConfig> categoryUnlockedBluePrints = SingletonManager.Get<Dungeon>().GetCategoryUnlockedBluePrints(this.moduleCategories[this.currentCategoryIndex]);
                this.constructionOptionsTable.Height = 0f;
                this.constructionOptionsTable.ReserveChildren(categoryUnlockedBluePrints.Count, this.constructionOptionPrefab, "Module");
                this.constructionOptionsTable.RefreshChildrenIList(categoryUnlockedBluePrints, new AgeTransform.RefreshTableItem<BluePrintConfig>(this.RefreshConstructibleItem), true, false);
                this.constructionOptionsTable.ArrangeChildren();
                int currentCategoryModuleCount = this.GetCurrentCategoryModuleCount();
                // A category with no unlocked blueprints hides both the table and the info box,
                // and the positioning below is skipped.
                this.constructionOptionsTable.Visible = (currentCategoryModuleCount > 0);
                this.constructionInfos.Visible = (currentCategoryModuleCount > 0);
                if (currentCategoryModuleCount > 0)
                {
                    Rect bounds = default(Rect);
                    Rect rect2 = default(Rect);
                    this.AgeTransform.ComputeGlobalPosition(ref bounds);
                    this.constructionCategoryItems[this.currentCategoryIndex].AgeTransform.ComputeGlobalPosition(ref rect2);
                    // Subtracting the panel's global origin turns the button's global rectangle
                    // into panel-local coordinates. Example: button at x 300 and width 100, panel
                    // at x 100, table width 200. Local x is 200, the button centre is 250, and the
                    // table X becomes 150. The table's top sits at the button's bottom edge.
                    rect2.x -= bounds.x;
                    rect2.y -= bounds.y;
                    this.constructionOptionsTable.X = (rect2.x + (0.5f * rect2.width)) - (0.5f * this.constructionOptionsTable.Width);
                    this.constructionOptionsTable.Y = rect2.y + rect2.height;
                    // The info box is placed against the table's right edge; its Y is set per
                    // highlighted row in UpdateHighlightedModule.
                    this.constructionInfos.X = this.constructionOptionsTable.X + this.constructionOptionsTable.Width;
                    this.UpdateHighlightedModule();
                }
            }
        }

        #endregion

        #region IPopupMenuPanel
        /// <summary>
        /// Pressing the button of the open category closes it; any other index opens that category
        /// in place of the current one.
        /// </summary>
        public void ToggleCategoryByIndex(int categoryIndex)
        {
            if (this.currentCategoryIndex == categoryIndex)
            {
                UnselectCategoryByIndex(categoryIndex);
            }
            else
            {
                SelectCategoryByIndex(categoryIndex);
            }
        }
        /// <summary>
        /// Opening a new category resets the highlight to -1, so the first rotation lands on row 0.
        /// Later calls advance and wrap; with 3 rows, index 2 moves to 0. The highlighted row is
        /// then armed for building.
        /// </summary>
        public void RotateCategoryModuleSelection(int categoryIndex)
        {
            if (this.currentCategoryIndex != categoryIndex)
            {
                SelectCategoryByIndex(categoryIndex);
            }
            HighlightNextModule();
            SelectCurrentModule();
        }

        public void SelectCategoryByIndex(int categoryIndex)
        {
            gameControlManager.SetHeroStatsPanelDisplay(false, false);
            // Any open category is closed first so that its unselected event fires and it
            // unregisters before the new one registers.
            this.UnselectCurrentCategory();
            this.SetModuleDestructionMode(false);
            // The index must be set before ConstructionActive becomes true, because the setter's
            // RefreshContent reads currentCategoryIndex to pick the blueprints.
            this.currentCategoryIndex = categoryIndex;
            this.ConstructionActive = true;

            if (categoryIndex == 0)
            {
                gameControlManager.IsMajorModuleCategorySelected = true;
                gameControlManager.IsMinorModuleCategorySelected = false;
                gameEventManager.TriggerMajorModuleCategorySelectedEvent();
            }
            else
            {
                gameControlManager.IsMajorModuleCategorySelected = false;
                gameControlManager.IsMinorModuleCategorySelected = true;
                gameEventManager.TriggerMinorModuleCategorySelectedEvent();
            }

            PopupMenuPanel.RegisterPopupMenuPanel(this);
        }

        /// <summary>
        /// Does nothing while construction is inactive, so callers can invoke it without checking
        /// state first.
        /// </summary>
        public void UnselectCurrentCategory()
        {
            if (this.ConstructionActive)
            {
                this.UnselectCategoryByIndex(this.currentCategoryIndex);
            }
        }

        /// <summary>
        /// Sets the control service flag and the toggle first. On mouse/keyboard, turning the mode
        /// on installs the destruction cursor and closes any open category; turning it off restores
        /// the default cursor. On console only turning it on acts, and only with a room selected:
        /// the selection moves to that room's modules if it has destructible ones, otherwise an
        /// error notification is queued.
        /// </summary>
        public void SetModuleDestructionMode(bool on)
        {
            if (this.gameControlManager != null)
            {
                this.gameControlManager.ModuleDestructionMode = on;
            }
            if (moduleDestructionToggle != null)
            {
                this.moduleDestructionToggle.State = on;
            }

            if (this.inputService.CurrentControlScheme == Cyrotor.Unity.Framework.ControlScheme.MouseKeyboard)
            {
                if (on)
                {
                    if (this.guiManager != null)
                    {
                        this.guiManager.SetDefaultCursor(this.moduleDestructionCursorTexture);
                        this.guiManager.ChangeCursor(this.moduleDestructionCursorTexture, CursorMode.Auto);
                    }
                    this.UnselectCurrentCategory();
                }
                else if (this.guiManager != null)
                {
                    this.guiManager.SetDefaultCursor(null);
                    this.guiManager.ChangeCursorToDefault();
                }
            }
            else
            {
                if(selectableManager.SelectedRoom != null && on)
                {
                    if(selectableManager.SelectedRoom.Room.HasDestructibleModules())
                    {
                        selectableManager.SetCategory(SelectionCategory.Module, selectableManager.SelectedRoom.Room.UniqueID.ID, false);
                    } 
                    else 
                    {
                        SingletonManager.Get<NotificationPanel>().EnqueueNotification("%NoDestructibleModules", NotificationType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Console-only exit from destruction mode while module selection is active. Pressing
        /// Cancel, or having a selected room with no selected module and no destructible modules
        /// left, turns the toggle off and moves the selection back to RoomForMove.
        /// </summary>
        void Update()
        {
            if(this.inputService != null && inputService.CurrentControlScheme == ControlScheme.Console && this.selectableManager != null && this.moduleDestructionToggle.State)
            {
                if(this.selectableManager.CurrentCategory.Category == SelectionCategory.Module)
                {
                    if(this.inputService.GetControlDown(global::Control.Cancel) || (this.selectableManager.SelectedRoom != null && this.selectableManager.GetCurrentCategorySelectedElement() ==  null && !this.selectableManager.SelectedRoom.Room.HasDestructibleModules()))
                    {
                        this.moduleDestructionToggle.State = false;
                        this.selectableManager.SetCategory(SelectionCategory.RoomForMove);
                    }
                }
            }
        }

        public void ToggleModuleDestructionMode()
        {
            // The toggle's current state is the source of truth, so this flips whatever mode is
            // shown on screen.
            SetModuleDestructionMode(!this.moduleDestructionToggle.State);
        }

        public virtual void OnEscapeBehavior()
        {
            this.UnselectCurrentCategory();
        }
        #endregion

        #region PopupMenuPanel


        /// <summary>
        /// Refreshes only after subscribing, so an FIDS change during display also rebuilds the
        /// content. OnHide removes the same handler; C# delegate equality on target and method lets
        /// the new delegate remove the old one.
        /// </summary>
        protected override IEnumerator OnShow(params object[] parameters)
        {
            yield return base.OnShow(parameters);
            this.gameEventManager.OnDungeonFIDSChanged += new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
            this.RefreshContent();
            yield break;
        }

        protected override IEnumerator OnHide(bool instant)
        {
            this.gameEventManager.OnDungeonFIDSChanged -= new DungeonFIDSChangedEventHandler(this.OnDungeonFIDSChanged);
            yield return base.OnHide(instant);
            yield break;
        }

        /// <summary>
        /// Sets the starting state and the category order, and subscribes to room selection, module
        /// built and in-game click events. Unlike the FIDS handler, these subscriptions are not
        /// removed in OnHide.
        /// </summary>
        protected override IEnumerator OnLoad()
        {
            this.currentCategoryIndex = -1;
            this.currentModuleIndex = -1;
            this.ConstructionActive = false;
            this.constructionOptionsTable.Alpha = 0f;
            this.moduleCategories = new List<ModuleCategory>();
            this.moduleCategories.Add(ModuleCategory.MajorModule);
            this.moduleCategories.Add(ModuleCategory.MinorModule_Support);
            this.moduleCategories.Add(ModuleCategory.MinorModule_Offense);
            this.moduleCategories.Add(ModuleCategory.MinorModule_Debuff);

            this.gameEventManager.OnRoomSelectionChanged += new RoomSelectionEventHandler(this.OnRoomSelectionChanged);
            this.gameEventManager.OnModuleBuilt += new ModuleBuiltEventHandler(this.OnModuleBuilt);
            this.gameEventManager.OnInGameClickDown += new InGameClickDownEventHandler(this.OnInGameClickDown);
            // On console, selecting the destruction toggle closes any open category through
            // DestroyToggle_OnSelected.
            if (this.inputService.CurrentControlScheme == Cyrotor.Unity.Framework.ControlScheme.Console)
            {
                moduleDestructionToggle.GetComponent<Selectable>().OnSelected += DestroyToggle_OnSelected;
            }
            yield return base.OnLoad();
            yield break;
        }
        #endregion

        #region Methods

        private void HighlightNextModule()
        {
            int currentCategoryModuleCount = this.GetCurrentCategoryModuleCount();
            // The check avoids a modulo by zero and leaves the index unchanged when the table has
            // no visible rows.
            if (currentCategoryModuleCount > 0)
            {
                this.currentModuleIndex = ((this.currentModuleIndex + 1) % currentCategoryModuleCount);
                this.UpdateHighlightedModule();
            }
        }

        private int GetCurrentCategoryModuleCount()
        {
            return this.constructionOptionsTable.ComputeVisibleChildren();
        }

        /// <summary>
        /// Walks the buttons in parallel with moduleCategories by position, so
        /// constructionCategoryItems must not hold more entries than the four categories. A button
        /// gets the new icon as soon as one unlocked blueprint in its category is missing from
        /// checkedModuleNames.
        /// </summary>
        private void RefreshNewIconInCategoryItems()
        {
            Dungeon dungeon = SingletonManager.Get<Dungeon>();
            int i = 0;
            foreach(ConstructionCategoryItem item in this.constructionCategoryItems)
            {
                List<BluePrintConfig> categoryUnlockedBluePrints = dungeon.GetCategoryUnlockedBluePrints(this.moduleCategories[i]);
                bool newIconFlag = false;
                foreach(BluePrintConfig config in categoryUnlockedBluePrints)
                {
                    if(!checkedModuleNames.Contains(config.Name))
                    {
                        newIconFlag = true;
                        break;
                    }
                }

                item.GetComponent<ConstructionCategoryItem>().SetNewIcon(newIconFlag);

                i++;
            }
        }

        /// <summary>
        /// The clicked object's position in constructionCategoryItems is its category index.
        /// </summary>
        private void OnToggleConstructionCategoryCB(GameObject obj)
        {
            ConstructionCategoryItem item = obj.GetComponent<ConstructionCategoryItem>();
            int index = Array.IndexOf(this.constructionCategoryItems, item);
            this.ToggleCategoryByIndex(index);
        }

        private void UnselectCategoryByIndex(int categoryIndex)
        {
            // Deactivating first clears all toggles, the cursor and the blueprint name. The event
            // fired below depends on the index passed in: 0 gives the major event and any other
            // value the minor one.
            this.ConstructionActive = false;
            this.constructionCategoryItems[this.currentCategoryIndex].Toggle.State = false;
            this.currentCategoryIndex = -1;

            if (categoryIndex == 0)
            {
                this.gameEventManager.TriggerMajorModuleCategoryUnselectedEvent();
                this.gameControlManager.IsMajorModuleCategorySelected = false;
            }
            else
            {
                this.gameEventManager.TriggerMinorModuleCategoryUnselectedEvent();
                this.gameControlManager.IsMinorModuleCategorySelected = false;
            }

            PopupMenuPanel.UnregisterPopupMenuPanel(this);
        }

        /// <summary>
        /// Finds the clicked row among the visible rows. If it is not found, currentModuleIndex
        /// keeps its old value, but the clicked panel itself is still armed.
        /// </summary>
        private void OnModuleSelected(ConstructibleModuleItem selectedModulePanel)
        {
            int currentCategoryModuleCount = this.GetCurrentCategoryModuleCount();
            for (int i = 0; i < currentCategoryModuleCount; i++)
            {
                if (this.constructionOptionsTable.GetChildren()[i].GetComponent<ConstructibleModuleItem>() == selectedModulePanel)
                {
                    this.currentModuleIndex = i;
                    break;
                }
            }
            this.UpdateHighlightedModule();
            this.SelectCurrentModule(selectedModulePanel);
        }

        /// <summary>
        /// Nothing is armed while no row is highlighted. Without an explicit panel, the row at
        /// currentModuleIndex is used. The blueprint name stays set until ConstructionActive turns
        /// false.
        /// </summary>
        private void SelectCurrentModule(ConstructibleModuleItem selectedModulePanel = null)
        {
            if (this.currentModuleIndex < 0)
            {
                return;
            }

            if (selectedModulePanel == null)
            {
                List<AgeTransform> children = this.constructionOptionsTable.GetChildren();
                selectedModulePanel = children[this.currentModuleIndex].GetComponent<ConstructibleModuleItem>();
            }
            this.guiManager.SetDefaultCursor(this.buildCursorTexture);
            this.guiManager.ChangeCursor(this.buildCursorTexture, CursorMode.Auto);
            this.gameControlManager.ConstructionBPName = selectedModulePanel.BPConfig.Name;
            
        }

        private void OnRoomSelectionChanged(Room selectedRoom)
        {
            this.RefreshContent();
        }

        private void OnDungeonFIDSChanged()
        {
            this.RefreshContent();
        }

        /// <summary>
        /// Every row is unbound before the table is refilled, so no row keeps an old blueprint
        /// binding.
        /// </summary>
        private void UnbindConstructibleModuleItems()
        {
            List<ConstructibleModuleItem> children = this.constructionOptionsTable.GetChildren<ConstructibleModuleItem>(true);
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Unbind();
            }
        }

        private void RefreshConstructibleItem(AgeTransform tableItem, BluePrintConfig bpConfig, int index)
        {
            ConstructibleModuleItem moduleItem = tableItem.GetComponent<ConstructibleModuleItem>();
            moduleItem.Bind(bpConfig);
            // Removing the handler before adding it keeps exactly one subscription per row, even
            // though rows are rebound on every refresh.
            if (moduleItem.OnSelected != null)
            {
                moduleItem.OnSelected -= new ConstructibleModuleItem.OnSelectedHandler(this.OnModuleSelected);
            }
            moduleItem.OnSelected += new ConstructibleModuleItem.OnSelectedHandler(this.OnModuleSelected);
            // The second argument asks the row to show its new icon when the player has not yet
            // highlighted this blueprint.
            moduleItem.RefreshContent(this.GuiService.GuiPanelHelper, !checkedModuleNames.Contains(moduleItem.BPConfig.Name));
        }

        private void UpdateSelectedCategory()
        {
            for (int i = 0; i < this.constructionCategoryItems.Length; i++)
            {
                // Only the open category's button stays toggled on; the highlight is cleared, then
                // the table is rebuilt.
                this.constructionCategoryItems[i].Toggle.State = (i == this.currentCategoryIndex);
            }
            this.currentModuleIndex = -1;
            this.RefreshContent();
        }

        private void UpdateHighlightedModule()
        {
            // Places the info box level with the highlighted row, then centres it on that row.
            // Example: table Y 100, margin 10, row height 40, spacing 5, index 2, box height 60.
            // 100 + 10 + 80 = 190, plus 2 × 5 gives 200, plus 20 − 30 gives 190.
            this.constructionInfos.Y = this.constructionOptionsTable.Y + this.constructionOptionsTable.VerticalMargin + (this.constructionOptionsTable.ChildHeight * this.currentModuleIndex);
            if (this.currentModuleIndex > 0)
            {
                this.constructionInfos.Y += this.currentModuleIndex * this.constructionOptionsTable.VerticalSpacing;
            }
            this.constructionInfos.Y += (this.constructionOptionsTable.ChildHeight * 0.5f) - (this.constructionInfos.Height * 0.5f);
            int currentCategoryModuleCount = this.GetCurrentCategoryModuleCount();
            // Only the highlighted row's toggle is on; every other visible row is switched off.
            for (int i = 0; i < currentCategoryModuleCount; i++)
            {
                AgeControlToggle toggle = this.constructionOptionsTable.GetChildren()[i].GetComponent<AgeControlToggle>();
                toggle.State = (i == this.currentModuleIndex);
            }
            List<AgeTransform> children = this.constructionOptionsTable.GetChildren();
            // The highlighted row's switch data serves both as the name recorded as checked and as
            // the key for the description lookup. A failed lookup shows a placeholder text.
            if (children.Count > 0 && currentModuleIndex >= 0)
            {
                AgeControlToggle toggle = children[this.currentModuleIndex].GetComponent<AgeControlToggle>();
                checkedModuleNames.Add(toggle.OnSwitchData);
                children[this.currentModuleIndex].GetComponent<ConstructibleModuleItem>().HideNewIcon();
                RefreshNewIconInCategoryItems();
                GuiElement guiElement;
                if(this.GuiService.GuiPanelHelper.TryGetGuiElement(toggle.OnSwitchData, out guiElement))
                {
                   moduleDescriptionLabel.Text = guiElement.Description;
                }
                else
                {
                    moduleDescriptionLabel.Text = "<<UNABLE TO FIND MODULE DESCRIPTION>>";
                }
            }
        }

        private void OnModuleBuilt(BluePrintConfig bpConfig)
        {
            // Each build closes the category unless multiple-construction mode is on, in which
            // case the blueprint stays armed for further builds.
            if (this.gameControlManager != null && !this.gameControlManager.MultipleModuleConstructionsMode)
            {
                this.UnselectCurrentCategory();
            }
        }

        private void OnInGameClickDown(MouseButton mouseButton)
        {
            // A secondary click leaves both construction and destruction mode.
            if (mouseButton == MouseButton.Secondary)
            {
                this.UnselectCurrentCategory();
                this.SetModuleDestructionMode(false);
            }
        }

        private void OnModuleDestructionButtonClick()
        {
            // The toggle has already changed state when this runs, so the mode simply follows it.
            this.SetModuleDestructionMode(this.moduleDestructionToggle.State);
        }

        private void OnApplyHighDefinition(float scale)
        {
            // Rows are unbound and destroyed; the next RefreshContent reserves new ones from the
            // prefab.
            this.UnbindConstructibleModuleItems();
            this.constructionOptionsTable.DestroyAllChildren();
        }
        private void DestroyToggle_OnSelected()
        {
            this.UnselectCurrentCategory();
        }
        #endregion
    }
}
