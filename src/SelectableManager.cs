/*
 * Drives gamepad navigation between on-screen selectable elements, grouped into named categories
 * of which only one is current at a time. Selectables register themselves under a name built from
 * their category and sub-category ID, and each frame Update reads stick, trigger and bumper input
 * to move the selection, switch categories, open panels or confirm the selected element.
 * Categories are stacked by level in CategoryPipe, so a higher-level overlay can take over and,
 * when unset, hand control back to the highest lower level still filled. Start must find the input
 * service and see the gamepad scheme before anything works; otherwise the component disables
 * itself and every public entry point returns early.
 */
using Cyrotor;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using GameUI.Scripts;

/// <summary>
/// Keeps, per category name, the registered elements and the one selected element, plus
/// per-category behaviour taken from serialized configs.
/// </summary>
public class SelectableManager : MonoBehaviour
{
	public event SelectionCategoryChangedHandler OnSelectionCategoryChanged;

	/// <summary>
	/// Used for any category that has no entry in categoryConfigs.
	/// </summary>
	[SerializeField]
	private SelectionCategoryConfig defaultCategoryConfig;
	[SerializeField]
	private SelectionCategoryConfig[] categoryConfigs;
	/// <summary>
	/// Built lazily from categoryConfigs on the first lookup; each configured Category must be
	/// unique, since Dictionary.Add throws on a repeat.
	/// </summary>
	private Dictionary<SelectionCategory, SelectionCategoryConfig> categoryConfigsByCategory;

	/// <summary>
	/// Returns the config for the current category.
	/// </summary>
	public SelectionCategoryConfig GetCurrentCategoryConfig()
	{
		// Reads the category from CurrentCategory only, so every sub-category of one category
		// shares the same config.
		return GetCategoryConfig(CurrentCategory.Category);
	}

	/// <summary>
	/// Returns the config for the specified category.
	/// </summary>
	public SelectionCategoryConfig GetCategoryConfig(SelectionCategory category)
	{
		if (categoryConfigsByCategory == null)
		{
			categoryConfigsByCategory = new Dictionary<SelectionCategory, SelectionCategoryConfig>();
			for (int i = 0; i < categoryConfigs.Length; i++)
				categoryConfigsByCategory.Add(categoryConfigs[i].Category, categoryConfigs[i]);
		}
		// A category without its own config falls back to defaultCategoryConfig, so this never
		// returns a value missing from the serialized fields unless that default is itself unset.
		return categoryConfigsByCategory.ContainsKey(category) ? categoryConfigsByCategory[category] : defaultCategoryConfig;
	}

	private IInputService inputManager;

	private IGameControlService gameControlManager;

	private IGameCameraService gameCameraService;

	private AgeManager ageManager;

	private GameNetworkManager gameNetworkManager;

	private Dungeon dungeon;

	private ConstructionPanel constructionPanel;

	private ConstructibleModuleCategorySelectable constructibleModuleCategorySelectable;

	/// <summary>
	/// Is selectable enabled? Set from the control scheme of the <see cref="IInputService"/>.
	/// </summary>
	public bool IsActive { get; private set; }

	/// <summary>
	/// Gets the current category.
	/// </summary>
	public SelectionCategoryData CurrentCategory { get; private set; }

	/// <summary>
	/// Refreshed twice per Update, because the category switch block may change the current
	/// category before navigation runs.
	/// </summary>
	private SelectionCategoryConfig _currentCategoryConfig;

	private RoomSelectable _selectedRoom;
	/// <summary>
	/// The element selected in the current category as seen by this frame's navigation;
	/// _previousSelected holds last frame's value so a change can restart the auto-confirm timer.
	/// </summary>
	private Selectable _selected;
	private Selectable _previousSelected;
	/// <summary>
	/// Scratch slots reused by the loops in Update to avoid per-frame locals.
	/// </summary>
	private Selectable _selectable;
	private List<Selectable> _selectables;
	private Selectable _bestSelectable;

	/// <summary>
	/// Set by SetCategory so that the Update after a category change does nothing, giving the new
	/// category one frame before it reacts to input.
	/// </summary>
	private bool skipNextUpdate;

	/// <summary>
	/// Time.time at which the current selection was made; measured against AutoConfirmTimeout.
	/// </summary>
	private float selectionTime;
	/// <summary>
	/// True from a selection change until that selection is confirmed, so an auto-confirm fires at
	/// most once per selection.
	/// </summary>
	private bool autoConfirmTimerEngaged;

	private HeroPanel heroStatsPanel;

	public RoomSelectable SelectedRoom
	{
		get { return _selectedRoom; }
	}

	void Update()
	{
		// Until SetCategory has run, currentCategoryName is empty and Update returns here; since
		// SetCategory returns early while IsActive is false, nothing below runs before Start has
		// found the input service.
		if (!Cyrotor.Unity.Framework.Application.HasFocus)
			return;
		if (string.IsNullOrEmpty(currentCategoryName))
			return;
		if (skipNextUpdate)
		{
			skipNextUpdate = false;
			return;
		}

		if (inputManager == null)
			inputManager = Services.GetService<IInputService>();
		if (gameControlManager == null)
			gameControlManager = Services.GetService<IGameControlService>();
		// gameCameraService is assigned only in Start, after the gamepad check; navigation is
		// suspended while the tactical map is shown.
		if (gameCameraService.IsTacticalMapActive())
			return;
		_currentCategoryConfig = GetCurrentCategoryConfig();
		ConstructionControlPanel constructionControlPanel = SingletonManager.Get<ConstructionControlPanel>();
		// The as-cast yields null when the HeroPanel singleton is not a HeroesPadPanel, which is
		// why the branches below test heroesPadPanel before use.
		HeroesPadPanel heroesPadPanel = SingletonManager.Get<HeroPanel>() as HeroesPadPanel;
		switch (CurrentCategory.Category)
		{
			// In each case the else-if order sets priority: with a room selected, a held left
			// trigger wins over the right trigger, then the right bumper, then the left bumper.
			case SelectionCategory.RoomForMove:
				_selectedRoom = GetCategorySelectedElement(SelectionCategory.RoomForMove) as RoomSelectable;
				// GetControl tests the held state rather than the press, so holding the left
				// trigger over a room enters that room's own Module category, named for example
				// Module#12 when the room ID is 12.
				if (_selectedRoom != null && inputManager.GetControl(Control.TriggerLeft))
				{
					SetCategory(SelectionCategory.Module, _selectedRoom.Room.UniqueID.ID);
				}
				else if (inputManager.GetControlDown(Control.TriggerRight))
				{
					// Only opens the build menu while the selection pane is neither showing nor
					// hiding, so a press during its animation is ignored.
					if (constructionControlPanel.ConstructionModeSelectionPane.IsShowing == false && constructionControlPanel.ConstructionModeSelectionPane.IsHiding == false)
					{
						SetCategory(SelectionCategory.BuildMenu);
						gameControlManager.MultipleModuleConstructionsMode = true;
					}
				}
				else if (inputManager.GetControlDown(Control.BumperRight))
				{
					if (heroesPadPanel != null && heroesPadPanel.IsShowing == false && heroesPadPanel.IsHiding == false && constructionControlPanel.ConstructionModeInitialPane.IsShowing == false && constructionControlPanel.ConstructionModeInitialPane.IsHiding == false)
					{
						DisplayHeroesStats(true);
					}
				}
				else if (_selectedRoom != null && inputManager.GetControlDown(Control.BumperLeft))
				{
					// With no selected heroes in a multiplayer session the room interacts
					// directly; in every other case each selected hero is sent to the room, which
					// does nothing when the list is empty.
					if (Hero.SelectedHeroes.Count == 0 && gameNetworkManager.IsMultiplayerSession() == true)
					{
						_selectedRoom.Room.InteractWithRoomInteractible();
					}
					else
					{
						for (int i = 0; i < Hero.SelectedHeroes.Count; i++)
						{
							Hero hero = Hero.SelectedHeroes[i];
							hero.MoveToRoomInteractibleElement(_selectedRoom.Room);
						}
					}
				}
				break;
			case SelectionCategory.Module:
				// Module, BuildMenu and RoomForBuild share the same rule: the right bumper opens
				// the hero stats only while the matching construction pane and the pad panel are
				// both idle.
				if (heroesPadPanel != null && constructionControlPanel.ConstructionModeDestructionPane.IsShowing == false && constructionControlPanel.ConstructionModeDestructionPane.IsHiding == false && inputManager.GetControlDown(Control.BumperRight))
				{
					if (heroesPadPanel.IsShowing == false && heroesPadPanel.IsHiding == false)
					{
						DisplayHeroesStats(true);
					}
				}
				break;
			case SelectionCategory.BuildMenu:
				if (heroesPadPanel != null && constructionControlPanel.ConstructionModeSelectionPane.IsShowing == false && constructionControlPanel.ConstructionModeSelectionPane.IsHiding == false && inputManager.GetControlDown(Control.BumperRight))
				{
					if (heroesPadPanel.IsShowing == false && heroesPadPanel.IsHiding == false)
					{
						DisplayHeroesStats(true);
					}
				}
				break;
			case SelectionCategory.RoomForBuild:
				if (heroesPadPanel != null && constructionControlPanel.ConstructionModePlacementPane.IsShowing == false && constructionControlPanel.ConstructionModePlacementPane.IsHiding == false && inputManager.GetControlDown(Control.BumperRight))
				{
					if (heroesPadPanel.IsShowing == false && heroesPadPanel.IsHiding == false)
					{
						DisplayHeroesStats(true);
					}
				}
				break;
			case SelectionCategory.HeroStatsPanel_Merchant:
				if (inputManager.GetControlDown(Control.KeyboardEscape))
				{
					SingletonManager.Get<MainGameScreen>().MerchantPanel.OnEscapeBehavior();
				}
				else if (inputManager.GetControlDown(Control.BumperRight))
				{
					// Hides the merchant first and points the pad at tab index 1 before opening
					// the stats panel.
					SingletonManager.Get<MainGameScreen>().MerchantPanel.Hide(false);
					if (heroesPadPanel != null)
					{
						heroesPadPanel.CurrentTabIndex = 1;
					}

					if (heroesPadPanel != null && heroesPadPanel.IsShowing == false && heroesPadPanel.IsHiding == false)
						DisplayHeroesStats(true);
				}
				break;
			case SelectionCategory.HeroStatsPanel_Attributes:
			case SelectionCategory.HeroStatsPanel_Equipment:
			case SelectionCategory.HeroStatsPanel_Skills:
			case SelectionCategory.HeroStatsPanel_Inventory:
			case SelectionCategory.HeroStatsPanel_BackPack:
			case SelectionCategory.HeroStatsPanel_Biography:
			case SelectionCategory.PlayerList:
			case SelectionCategory.SystemMenu:
				// In hero stats, player list and system menu categories input is read only while
				// the pad panel is idle; the right bumper closes it and returns to room movement.
				if (heroesPadPanel != null && heroesPadPanel.IsShowing == false && heroesPadPanel.IsHiding == false)
				{
					if (inputManager.GetControlDown(Control.KeyboardEscape))
					{
						heroesPadPanel.OnEscapeBehavior();
					}
					else if (inputManager.GetControlDown(Control.BumperRight) && heroesPadPanel.IsShowing == false && heroesPadPanel.IsHiding == false && constructionControlPanel.ConstructionModeInitialPane.IsShowing == false && constructionControlPanel.ConstructionModeInitialPane.IsHiding == false)
					{
						heroesPadPanel.Hide(false);
						SetCategory(SelectionCategory.RoomForMove);
					}
				}
				break;
			case SelectionCategory.TopPanel:
				break;
		}
		_currentCategoryConfig = GetCurrentCategoryConfig();
		_selected = GetCurrentCategorySelectedElement();
		// Indexing without a check is possible because any name that reached currentCategoryName
		// went through AssertCategoryIsSet in SetCategory.
		_selectables = selectablesByCategoryName[currentCategoryName];
		float selectableWeight, bestSelectableWeight;
		Vector2 inputDir, selectableDir;
		// Used by the Radial mode both as the starting point for directions and as the target of
		// its default selection.
		Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
		switch (_currentCategoryConfig.Mode)
		{
			case SelectionMode.StepByStep:
				// With nothing selected, a default element is chosen first; the first non-null
				// element always wins because _selected is still null, then later ones replace it
				// only when the heuristic prefers them.
				if (_selected == null && _currentCategoryConfig.DefaultSelectionHeuristic != DefaultSelectionHeuristic.None)
				{
					if (_selectables.Count > 0)
					{
						Vector2 pos, bestPos = Vector2.zero;
						for (int i = 0; i < _selectables.Count; i++)
						{
							_selectable = _selectables[i];
							if (_selectable == null)
								continue;
							pos = _selectable.Get2DPosition();
							bool replaceBest = false;
							switch (_currentCategoryConfig.DefaultSelectionHeuristic)
							{
								case DefaultSelectionHeuristic.TopLeft:
									// TopLeft prefers the largest y, breaking ties by the smallest
									// x; LeftTop prefers the smallest x, breaking ties by the
									// largest y.
									replaceBest = pos.y > bestPos.y || pos.y == bestPos.y && pos.x < bestPos.x;
									break;
								case DefaultSelectionHeuristic.LeftTop:
									replaceBest = pos.x < bestPos.x || pos.x == bestPos.x && pos.y > bestPos.y;
									break;
							}
							if (_selected == null || replaceBest)
							{
								_selected = _selectable;
								bestPos = pos;
							}
						}
						// Calls the element's own Select, not this manager's Select; when every
						// entry is null or the list is empty the case ends without reading input.
						if (_selected != null) _selected.Select(false);
						else break;
					}
					else break;
				}
				// Each axis becomes -1, 0 or 1 from this frame's presses, with left and down
				// taking precedence over right and up; for example left plus up gives (-1, 1).
				inputDir =
					((inputManager.GetControlDown(Control.LeftStickLeft) ? -1 : inputManager.GetControlDown(Control.LeftStickRight) ? 1 : 0) * Vector2.right
					+ (inputManager.GetControlDown(Control.LeftStickDown) ? -1 : inputManager.GetControlDown(Control.LeftStickUp) ? 1 : 0) * Vector2.up);
				// A zero modifier means no change; otherwise the components are scaled one by one,
				// so a modifier of (1, -1) inverts vertical navigation.
				if (_currentCategoryConfig.InputDirectionModifier != Vector2.zero)
					inputDir = new Vector2(inputDir.x * _currentCategoryConfig.InputDirectionModifier.x, inputDir.y * _currentCategoryConfig.InputDirectionModifier.y);
				if (inputDir.sqrMagnitude == 0f)
					break;
				bestSelectableWeight = float.NegativeInfinity;
				_bestSelectable = null;
				// Picks the element with the highest weight other than the current one;
				// GetSelectableWeight returns negative infinity for elements out of range or
				// outside the allowed angle, so those never win.
				for (int i = 0; i < _selectables.Count; i++)
				{
					_selectable = _selectables[i];
					if (_selectable == null)
						continue;
					if (_selectable == _selected)
						continue;
					selectableWeight = GetSelectableWeight(_selectable, _selected, inputDir, _currentCategoryConfig);
					if (selectableWeight > bestSelectableWeight)
					{
						_bestSelectable = _selectable;
						bestSelectableWeight = selectableWeight;
					}
				}
				// When nothing lies in the pressed direction and the config allows looping, the
				// search runs again against the reversed direction to wrap around to the other
				// side.
				if (_bestSelectable == null && _currentCategoryConfig.AllowSelectionLoop)
				{
					bestSelectableWeight = float.NegativeInfinity;
					for (int i = 0; i < _selectables.Count; i++)
					{
						_selectable = _selectables[i];
						if (_selectable == null)
							continue;
						if (_selectable == _selected)
							continue;
						selectableWeight = GetSelectableInverseWeight(_selectable, _selected, inputDir, _currentCategoryConfig);
						if (selectableWeight > bestSelectableWeight)
						{
							_bestSelectable = _selectable;
							bestSelectableWeight = selectableWeight;
						}
					}
				}
				if (_bestSelectable != null)
				{
					// Goes through this manager's Select so the previous element of the category
					// is unselected and the dictionary records the new one.
					Select(_bestSelectable);
					_selected = _bestSelectable;
				}
				break;
			case SelectionMode.Radial:
				// Radial mode uses analog axis values, so the input direction has continuous
				// length and angle instead of -1, 0 or 1 steps.
				inputDir =
					inputManager.GetAxisValue(_currentCategoryConfig.RadialModeXAxis) * Vector2.right
					+ inputManager.GetAxisValue(_currentCategoryConfig.RadialModeYAxis) * Vector2.up;
				if (_selected == null || inputDir.sqrMagnitude == 0f)
				{
					if (_currentCategoryConfig.DefaultSelectionHeuristic != DefaultSelectionHeuristic.None)
					{
						if (_selectables.Count > 0)
						{
							// When a selection exists, the search starts from its position and
							// only elements closer to the screen centre replace it, so a centred
							// stick snaps the selection to the element nearest the centre.
							Vector2 pos, bestPos = _selected == null ? Vector2.zero : _selected.Get2DPosition();
							for (int i = 0; i < _selectables.Count; i++)
							{
								_selectable = _selectables[i];
								if (_selectable == null)
									continue;
								pos = _selectable.Get2DPosition();
								if (_selected == null || (pos - screenCenter).sqrMagnitude < (bestPos - screenCenter).sqrMagnitude)
								{
									_selected = _selectable;
									bestPos = pos;
								}
							}
							if (_selected != null) { if (_selected.IsSelected == false) _selected.Select(false); }
							else break;
						}
						else break;
					}
				}
				if (inputDir.sqrMagnitude == 0f)
				{
					// Without a default heuristic, releasing the stick clears the selection
					// entirely.
					if (_currentCategoryConfig.DefaultSelectionHeuristic == DefaultSelectionHeuristic.None)
					{
						if (_selected != null)
							_selected.OnUnselect();
						_selected = null;
					}
				}
				else
				{
					bestSelectableWeight = float.NegativeInfinity;
					_bestSelectable = null;
					for (int i = 0; i < _selectables.Count; i++)
					{
						_selectable = _selectables[i];
						if (_selectable == null)
							continue;
						// Directions are measured from the current selection, or from the screen
						// centre when none; the weight is the cosine between normalized vectors,
						// so only angle counts and distance is ignored.
						selectableDir = (_selected != null ? _selectable.Get2DPosition() - _selected.Get2DPosition() : _selectable.Get2DPosition() - screenCenter);
						selectableWeight = Vector2.Dot(selectableDir.normalized, inputDir.normalized);
						if (selectableWeight > bestSelectableWeight)
						{
							_bestSelectable = _selectable;
							bestSelectableWeight = selectableWeight;
						}
					}
					// Skips the call when the best match is already selected, so holding the stick
					// toward the same element does not reselect it every frame.
					if (_bestSelectable != null && _bestSelectable.IsSelected == false)
					{
						Select(_bestSelectable);
						_selected = _bestSelectable;
					}
				}
				break;
			case SelectionMode.Scroll:
				// Scroll mode selects the first registered element when none is selected.
				if (_selected == null && _selectables.Count > 0)
				{
					_selected = _selectables[0];
					_selected.Select(true);
				}

				AGEScrollViewSelectable scrollViewSelectable = _selected as AGEScrollViewSelectable;
				if (scrollViewSelectable != null)
				{
					float value = inputManager.GetAxisValue(_currentCategoryConfig.RadialModeYAxis);
					inputDir = value * Vector2.up;
					if (inputDir.sqrMagnitude != 0)
					{
						// Scrolls one step per frame in the sign of the vertical axis for as long
						// as it is held away from zero.
						scrollViewSelectable.Scroll(Math.Sign(value));
					}
				}
				break;
		}
		// Restarts the auto-confirm timer whenever the selection differs from last frame's.
		if (_selected != null && _selected != _previousSelected)
		{
			selectionTime = Time.time;
			autoConfirmTimerEngaged = true;
		}
		_previousSelected = _selected;

		if (_selected != null)
		{
			Control controlToConfirm = Control.None;
			// After AutoConfirmTimeout seconds on one selection, the element is confirmed as if
			// with Control.Esc; otherwise the first ConfirmControls entry pressed this frame, in
			// array order, is used.
			if (_currentCategoryConfig.AutoConfirmTimeout > 0 && autoConfirmTimerEngaged && Time.time - selectionTime >= _currentCategoryConfig.AutoConfirmTimeout)
			{
				controlToConfirm = Control.Esc;
			}
			else
			{
				for (int i = 0; i < _currentCategoryConfig.ConfirmControls.Length; i++)
				{
					if (inputManager.GetControlDown(_currentCategoryConfig.ConfirmControls[i]))
					{
						controlToConfirm = _currentCategoryConfig.ConfirmControls[i];
						break;
					}
				}
			}
			if (controlToConfirm != Control.None)
			{
				_selected.Confirm(controlToConfirm);
				// Clearing the flag stops a timeout from confirming the same selection again on
				// later frames.
				autoConfirmTimerEngaged = false;
			}
		}
	}

	/// <summary>
	/// Acts only while the hero panel is idle; showing may pause the game first, and showing also
	/// requires a dungeon whose level is not over, while hiding has no such condition.
	/// </summary>
	void DisplayHeroesStats(bool on)
	{
		if (heroStatsPanel == null)
			heroStatsPanel = SingletonManager.Get<HeroPanel>();
		if (heroStatsPanel.IsShowing == false && heroStatsPanel.IsHiding == false)
		{
			if (on && gameControlManager.CanPauseGame(null, false))
			{
				// UnpauseOnHide is set only when the game was running before this pause.
				if (Time.timeScale != 0f)
				{
					if (heroStatsPanel == null)
						heroStatsPanel = SingletonManager.Get<HeroPanel>();
					heroStatsPanel.UnpauseOnHide = true;
				}
				gameControlManager.SetGamePause(true, true);
			}
			Dungeon dungeon = SingletonManager.Get<Dungeon>();
			if (on)
			{
				if (dungeon != null && !dungeon.IsLevelOver)
				{
					gameControlManager.SetHeroStatsPanelDisplay(on: true);
				}
			}
			else
			{
				gameControlManager.SetHeroStatsPanelDisplay(on: false);
			}
		}
	}

	/// <summary>
	/// Scores a candidate for step navigation, higher being better, and returns negative infinity
	/// to exclude it when it is beyond MaxPositionDelta or further than MaxPosDeltaToInputDirAngle
	/// degrees from the input direction.
	/// </summary>
	private float GetSelectableWeight(Selectable selectable, Selectable selected, Vector2 inputDir, SelectionCategoryConfig selectConfig)
	{
		if (!selectConfig.AllowDiagonals)
			inputDir = inputDir.RemoveDiagonals();
		Vector2 selectableDir = selectable.Get2DPosition() - selected.Get2DPosition();
		if (selectConfig.MaxPositionDelta > 0 && selectableDir.sqrMagnitude > selectConfig.MaxPositionDelta * selectConfig.MaxPositionDelta)
			return float.NegativeInfinity;
		float angle = Vector2.Angle(selectableDir, inputDir);
		if (angle <= selectConfig.MaxPosDeltaToInputDirAngle)
		{
			// The dot product uses the raw inputDir, so cos scales with the input length as well
			// as with alignment.
			float cos = Vector2.Dot(selectableDir.normalized, inputDir);
			if (selectConfig.AllowDiagonals)
				return cos * cos * cos / selectableDir.sqrMagnitude;
			else
			{
				// Without diagonals the weight is the reciprocal of cos times squared distance, so
				// the nearest aligned element wins; for example (100, 0) gives 1/10000 and (100,
				// 10) gives about 1/10049.
				float weight = cos * selectableDir.sqrMagnitude;
				if (weight != 0f)
					return 1f / weight;
				else
					return float.NegativeInfinity;
			}
		}
		else
			return float.NegativeInfinity;
	}

	/// <summary>
	/// Scores wrap-around candidates against the reversed input direction, with no MaxPositionDelta
	/// limit, for use only when GetSelectableWeight found nothing.
	/// </summary>
	private float GetSelectableInverseWeight(Selectable selectable, Selectable selected, Vector2 inputDir, SelectionCategoryConfig selectConfig)
	{
		inputDir = -inputDir;
		if (!selectConfig.AllowDiagonals)
			inputDir = inputDir.RemoveDiagonals();
		Vector2 selectableDir = selectable.Get2DPosition() - selected.Get2DPosition();
		float angle = Vector2.Angle(selectableDir, inputDir);
		if (angle <= selectConfig.MaxPosDeltaToInputDirAngle)
		{
			float cos = Vector2.Dot(selectableDir.normalized, inputDir);
			if (selectConfig.AllowDiagonals)
				return cos * cos * cos / selectableDir.sqrMagnitude;
			else
			{
				// Without diagonals this weight grows with distance, so the element farthest
				// behind the current one wins, which wraps the selection to the opposite end.
				float weight = cos * cos * cos * selectableDir.sqrMagnitude;
				if (weight != 0f)
					return weight;
				else
					return float.NegativeInfinity;
			}
		}
		else
			return float.NegativeInfinity;
	}

	public ConstructionPanel ConstructionPanel
	{
		get
		{
			// Meant only for the mouse and keyboard scheme; the panel singleton is fetched on
			// first access and cached.
			Diagnostics.Assert(inputManager.CurrentControlScheme == ControlScheme.MouseAndKeyboard);

			if (this.constructionPanel == null)
				this.constructionPanel = SingletonManager.Get<ConstructionPanel>();
			return this.constructionPanel;
		}
		private set{ constructionPanel = value; }
	}

	/// <summary>
	/// Gets the category pipe: the category set for each level.
	/// </summary>
	public SelectionCategoryData[] CategoryPipe { get; private set; }

	/// <summary>
	/// Maps each category name, such as Module#12, to the elements registered under it.
	/// </summary>
	public Dictionary<StaticString, List<Selectable>> SelectablesByCategoryName { get { return selectablesByCategoryName; } }

	public bool Debug { get { return debug; } }

	/// <summary>
	/// Runs as a coroutine so it can poll for the input service once per frame until it exists.
	/// </summary>
	IEnumerator Start()
	{
		// Wait for inputManager availability.
		IInputService _inputManager = null;
		while (_inputManager == null)
		{
			_inputManager = Services.GetService<IInputService>();
			yield return null;
		}
		// The control scheme is read once; any scheme other than GamePad disables this component,
		// so Update never runs and IsActive stays false.
		IsActive = _inputManager.CurrentControlScheme == ControlScheme.GamePad;
		if (!IsActive)
		{
			enabled = false;
			yield break;
		}

		inputManager = Services.GetService<IInputService>();
		gameCameraService = Services.GetService<IGameCameraService>();
		gameNetworkManager = SingletonManager.Get<GameNetworkManager>();

		CurrentCategory = new SelectionCategoryData();
		// One slot per level, 0 to 5, each starting as the empty marker with category None and
		// sub-category -1.
		CategoryPipe = new SelectionCategoryData[categoryLevelCount];
		for (int level = 0; level < CategoryPipe.Length; level++)
			CategoryPipe[level] = emptyCategoryData;
	}

	readonly int defaultCategoryLevel = 0;
	readonly int categoryLevelCount = 6;
	readonly SelectionCategoryData emptyCategoryData = new SelectionCategoryData(SelectionCategory.None, -1);
	/// <summary>
	/// Level of each overlay category in CategoryPipe; a category not listed here sits at level 0.
	/// </summary>
	readonly Dictionary<SelectionCategory, int> categoryLevels = new Dictionary<SelectionCategory, int>()
	{
		{ SelectionCategory.TopPanel, 1 },
		{ SelectionCategory.SessionListPanel, 1 },
		{ SelectionCategory.GameSelectionPanel, 1 },
		{ SelectionCategory.EndLevelPanel, 1 },
		{ SelectionCategory.VictoryPanel, 1 },
		{ SelectionCategory.GameOverPanel, 1 },
		{ SelectionCategory.Journal, 1 },
		{ SelectionCategory.Credits, 1 },
		{ SelectionCategory.Options, 1 },
		{ SelectionCategory.MPSaveListPanel, 2 },
		{ SelectionCategory.Album, 4 },
		{ SelectionCategory.RequesterPanel, 5 }
	};

	[SerializeField]
	private bool debug = false;
	private Dictionary<StaticString, List<Selectable>> selectablesByCategoryName = new Dictionary<StaticString, List<Selectable>>();
	private Dictionary<StaticString, Selectable> selectedByCategoryName = new Dictionary<StaticString, Selectable>();
	private string currentCategoryName;

	private int GetCategoryLevel(SelectionCategory category)
	{
		int level = defaultCategoryLevel;
		// On a miss TryGetValue writes 0 to level, which matches defaultCategoryLevel.
		categoryLevels.TryGetValue(category, out level);
		return level;
	}

	public Selectable GetCategorySelectedElement(SelectionCategory category, int subCategoryId = -1)
	{
		string categoryName = GetCategoryName(category, subCategoryId);
		return GetCategorySelectedElement(categoryName);
	}

	public Selectable GetCategorySelectedElement(string categoryName)
	{
		AssertCategoryIsSet(categoryName);
		// AssertCategoryIsSet guarantees the key, so this returns null for a category that never
		// had a selection instead of throwing.
		return selectedByCategoryName[categoryName];
	}

	/// <summary>
	/// Returns the currently selected element.
	/// </summary>
	public Selectable GetCurrentCategorySelectedElement()
	{
		if (string.IsNullOrEmpty(currentCategoryName))
			return null;
		return GetCategorySelectedElement(currentCategoryName);
	}

	/// <summary>
	/// Gets the list of selectables by category.
	/// </summary>
	public List<Selectable> GetSelectablesFromCategory(SelectionCategory category)
	{
		List<Selectable> result;
		// Looks up the plain category name, so only elements registered with sub-category ID -1 or
		// any other negative ID are found; a miss returns a new empty list without registering the
		// name.
		if (selectablesByCategoryName.TryGetValue(category.ToString(), out result))
			return result;
		else
			return new List<Selectable>();
	}

	/// <summary>
	/// Registers a selectable. If the selectable's category is current, displays it.
	/// </summary>
	public void RegisterSelectable(Selectable selectable)
	{
		if (!IsActive)
			return;
		// Elements may register before their category was ever set; the name's entries are created
		// here on first use.
		string categoryName = GetCategoryName(selectable.Category, selectable.SubCategoryID);
		if (debug)
			Diagnostics.Log("[Selectable] SelectableManager.RegisterSelectable categoryName={0}, selectable={1}", categoryName, selectable);
		AssertCategoryIsSet(categoryName);
		selectablesByCategoryName[categoryName].Add(selectable);
		// Only elements of the current category are displayed on registration; others stay hidden
		// until their category becomes current.
		if (currentCategoryName == categoryName)
			selectable.SetDisplay(true);
	}

	/// <summary>
	/// Unregisters a selectable. If it was selected, unselects it.
	/// </summary>
	public void UnregisterSelectable(Selectable selectable)
	{
		if (!IsActive)
			return;
		string categoryName = GetCategoryName(selectable.Category, selectable.SubCategoryID);
		if (debug)
			Diagnostics.Log("[Selectable] SelectableManager.UnregisterSelectable categoryName={0}, selectable={1}", categoryName, selectable);
		AssertCategoryIsSet(categoryName);
		// Unregistering an element that is not in its category's list logs an error and changes
		// nothing.
		if (!selectablesByCategoryName[categoryName].Contains(selectable))
		{
			Diagnostics.LogError("[Selectable] SelectableManager.UnregisterSelectable: {1} not registered for {0} category", categoryName, selectable);
			return;
		}
		selectablesByCategoryName[categoryName].Remove(selectable);
		// When the removed element was the category's selection, the category is left with no
		// selection.
		if (selectedByCategoryName[categoryName] == selectable)
		{
			selectedByCategoryName[categoryName] = null;
			selectable.OnUnselect();
		}
		if (currentCategoryName == categoryName)
			selectable.SetDisplay(false);
	}

	/// <summary>
	/// Updates the category and sets the previous current category's selectables to non-selectable.
	/// </summary>
	public void SetCategory(SelectionCategory newCategory, int newSubCategoryId = -1, bool overrideHigherLevelCategory = false)
	{
		if (!IsActive)
			return;
		SetCategory(new SelectionCategoryData(newCategory, newSubCategoryId), overrideHigherLevelCategory);
	}

	/// <summary>
	/// Updates the category and sets the previous current category's selectables to non-selectable.
	/// </summary>
	public void SetCategory(SelectionCategoryData newCategoryData, bool overrideHigherLevelCategory = false)
	{
		if (!IsActive)
			return;
		string categoryName = GetCategoryName(newCategoryData);
		// Setting the category that is already current is a no-op, so no displays change and no
		// event is raised.
		if (categoryName == currentCategoryName) return;
		int currentCategoryLevel = GetCategoryLevel(CurrentCategory.Category);
		int newCategoryLevel = GetCategoryLevel(newCategoryData.Category);
		// A lower-level category becomes current only with overrideHigherLevelCategory; otherwise
		// it is only recorded in the pipe, for example RoomForMove set while TopPanel is open is
		// stored at level 0 and taken up again once TopPanel is unset.
		bool changeCurrentCategory = newCategoryLevel >= currentCategoryLevel || overrideHigherLevelCategory;
		if (debug)
			Diagnostics.LogWarning("[Selectable] SelectableManager.SetCategory {0}({1}) > {2}({3}) changeCurrentCategory={4}", CurrentCategory.Category, currentCategoryLevel, categoryName, newCategoryLevel, changeCurrentCategory);
		if (changeCurrentCategory)
		{
			if (!string.IsNullOrEmpty(currentCategoryName))
			{
				for (int i = 0; i < selectablesByCategoryName[currentCategoryName].Count; i++)
				{
					Selectable selectable = selectablesByCategoryName[currentCategoryName][i];
					if (selectable == null)
						continue;
					selectable.SetDisplay(false);
				}
			}
			// remove sub-categories that are higher in the pipe tree
			if (newCategoryLevel < currentCategoryLevel)
				CategoryPipe[currentCategoryLevel] = emptyCategoryData;
			CurrentCategory = newCategoryData;
			currentCategoryName = categoryName;
		}
		// The pipe slot is written even when the current category does not change.
		CategoryPipe[newCategoryLevel] = newCategoryData;
		if (changeCurrentCategory)
		{
			SelectionCategoryConfig newCategoryConfig = GetCurrentCategoryConfig();
			AssertCategoryIsSet(currentCategoryName);
			for (int i = 0; i < selectablesByCategoryName[currentCategoryName].Count; i++)
			{
				Selectable selectable = selectablesByCategoryName[currentCategoryName][i];
				if (selectable == null)
					continue;
				// With ResetPreviousSelected only the element at index 0 is considered for
				// selection, as the displays are turned on.
				if (newCategoryConfig.ResetPreviousSelected && i == 0)
					Select(selectable);
				selectable.SetDisplay(true);
			}
			if (ageManager == null)
				ageManager = SingletonManager.Get<AgeManager>();
			if (newCategoryConfig.ForceAgeCursorPosition)
			{
				AGESelectable ageSelectable = GetCurrentCategorySelectedElement() as AGESelectable;
				if (ageSelectable != null)
				{
					ageSelectable.ForcedCursorPosition();
				}
			}
			if (dungeon == null)
				dungeon = SingletonManager.Get<Dungeon>(false);
			if (dungeon != null)
				dungeon.EnableGameMenuOrCloseTopMenuControl = newCategoryConfig.EnableGameMenuOrCloseTopMenuControl;
			// Raised after displays, selection and dungeon settings are updated, so listeners see
			// the finished state.
			skipNextUpdate = true;

			// publish event
			if (OnSelectionCategoryChanged != null) OnSelectionCategoryChanged(newCategoryData);
		}
	}

	/// <summary>
	/// Only removes the category recorded at its level with the same sub-category ID; anything else
	/// logs a warning and leaves everything unchanged.
	/// </summary>
	public void UnsetCategory(SelectionCategory category, int subCategoryId = -1)
	{
		if (!IsActive)
			return;
		int categoryLevel = GetCategoryLevel(category);
		SelectionCategoryData oldCategoryData = CategoryPipe[categoryLevel];
		if (oldCategoryData.Category != category || oldCategoryData.SubCategoryID != subCategoryId)
		{
			Diagnostics.LogWarning("[Selectable] Cannot unset {0}#{1} category: {2} level category is now {3}#{4}!", category, subCategoryId, categoryLevel, oldCategoryData.Category, oldCategoryData.SubCategoryID);
			return;
		}
		// change current category
		int currentCategoryLevel = GetCategoryLevel(CurrentCategory.Category);
		bool changeCurrentCategory = categoryLevel == currentCategoryLevel;
		if (debug)
			Diagnostics.LogWarning("[Selectable] SelectableManager.UnsetCategory {0}#{1}({2}) currentCategoryLevel={3} changeCurrentCategory={4}", category, subCategoryId, categoryLevel, currentCategoryLevel, changeCurrentCategory);
		CategoryPipe[categoryLevel] = emptyCategoryData;
		if (changeCurrentCategory)
		{
			SelectionCategoryData parentCategoryData = emptyCategoryData;
			// Walks down from the level below the current one and stops at the first non-empty
			// slot; for example unsetting RequesterPanel at level 5 with level 4 empty and
			// TopPanel at level 1 returns to TopPanel, and when the current level is 0 the loop
			// does not run and the error below is logged.
			for (int level = currentCategoryLevel; level > 0 && parentCategoryData == emptyCategoryData; level--, parentCategoryData = CategoryPipe[level])
				;
			if (parentCategoryData == emptyCategoryData)
			{
				Diagnostics.LogError("[Selectable] Cannot revert {0}#{1} category: no lower category found!", CurrentCategory.Category, CurrentCategory.SubCategoryID);
				return;
			}
			// The override is needed because the parent is always at a lower level than the
			// category being left.
			SetCategory(parentCategoryData, true);
		}
	}

	/// <summary>
	/// Unselects currently selected element and selects the specified one.
	/// </summary>
	public void Select(Selectable selectable, bool silent = false)
	{
		if (!IsActive)
			return;
		if (debug)
			Diagnostics.Log("[Selectable] SelectableManager.Select {0}", selectable.name);
		string categoryName = GetCategoryName(selectable.Category, selectable.SubCategoryID);
		AssertCategoryIsSet(categoryName);
		// Unselects whatever the category held, including the same element, so selecting it again
		// calls OnUnselect and then OnSelect.
		if (selectedByCategoryName[categoryName] != null)
		{
			if (debug)
				Diagnostics.Log("[Selectable] SelectableManager.Select {0} > Unselect {1}", selectable.name, selectedByCategoryName[categoryName].name);
			selectedByCategoryName[categoryName].OnUnselect();
		}
		selectedByCategoryName[categoryName] = selectable;
		selectable.OnSelect(silent);
	}

	/// <summary>
	/// Creates missing entries for a name rather than failing, so later indexing of both
	/// dictionaries by that name cannot throw.
	/// </summary>
	void AssertCategoryIsSet(string categoryName)
	{
		if (!selectablesByCategoryName.ContainsKey(categoryName))
			selectablesByCategoryName.Add(categoryName, new List<Selectable>());
		if (!selectedByCategoryName.ContainsKey(categoryName))
			selectedByCategoryName.Add(categoryName, null);
	}

	/// <summary>
	/// Caches built names per category and sub-category ID, so repeated lookups in Update do not
	/// build new strings.
	/// </summary>
	private Dictionary<SelectionCategory, Dictionary<int, string>> cachedCategoryName = new Dictionary<SelectionCategory, Dictionary<int, string>>();

	string GetCategoryName(SelectionCategoryData categoryData)
	{
		return GetCategoryName(categoryData.Category, categoryData.SubCategoryID);
	}

	/// <summary>
	/// The sub-category ID is appended only when it is zero or more: Module with 12 gives
	/// Module#12, and with -1 gives Module.
	/// </summary>
	string GetCategoryName(SelectionCategory category, int subCategoryId = -1)
	{
		if (!cachedCategoryName.ContainsKey(category))
		{
			cachedCategoryName.Add(category, new Dictionary<int, string>());
		}
		if (!cachedCategoryName[category].ContainsKey(subCategoryId))
		{
			string name = category.ToString();
			if (subCategoryId >= 0)
				name += "#" + subCategoryId;
			cachedCategoryName[category].Add(subCategoryId, name);
		}
		return cachedCategoryName[category][subCategoryId];
	}
}
