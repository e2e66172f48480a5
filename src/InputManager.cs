/*
 * Turns raw Unity keyboard, mouse and gamepad input into named game controls, and sends mouse
 * clicks and wheel turns to the colliders under the cursor. BindServices runs as a coroutine that
 * binds the other services, reads settings from the registry and sets isServiceReady last; until
 * then Update does nothing. Each control's binding is a registry string parsed into alternatives
 * of simultaneous inputs and cached in inputsMapping. Results are cached per frame and cleared in
 * LateUpdate, and a Down result is handed out once per frame. A list of interactivity lock reasons
 * drives BlockControls, which makes every control read as inactive.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Platform;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using Cyrotor.Unity.XboxOne;
using ConsoleUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Users;

using System.Linq;

public class InputManager : Manager, IInputService, IService {
	/// <summary>
	/// Capacity of the StringBuilder passed to GetKeyboardLayoutName in BindServices.
	/// </summary>
	private const int KL_NAMELENGTH = 9;

	/// <summary>
	/// Per-control keys are appended to this base path, e.g. control ToggleGui gives
	/// "Settings/Controls/Keyboard/Default/ToggleGui", or
	/// "Settings/Controls/Keyboard/KBL_&lt;layout&gt;/ToggleGui" for a layout-specific binding.
	/// </summary>
	public static readonly StaticString KeyboardControlsBaseRegistryPath = (StaticString)"Settings/Controls/Keyboard/";

	public static readonly StaticString EnableXBoxControllerRegistryPath = (StaticString)"Settings/Controls/EnableXBoxController";

	private static readonly StaticString xBoxOneControlsBaseRegistryPath = (StaticString)"Settings/Controls/XBoxOneController/";

	/// <summary>
	/// Indexed by (int)Control and built lazily in GetKeyboardInputs; indexing relies on the enum
	/// values running 0..n-1 in declaration order.
	/// </summary>
	private StaticString[] controlToRegistryPath;

	/// <summary>
	/// Built in the same pass as controlToRegistryPath, using KeyboardLayoutName as it is at that
	/// moment; later calls reuse these paths without rebuilding them.
	/// </summary>
	private StaticString[] controlKBLToRegistryPath;

	private readonly StaticString edgeScrollingEnabledRegistryPath = (StaticString)"Settings/Controls/EdgeScrollingEnabled";

	private readonly StaticString edgeScrollingBordersWidthRegistryPath = (StaticString)"Settings/Controls/EdgeScrollingBordersWidth";

	[SerializeField]
	private LayerMask gameMouseClickLayerMask;

	[SerializeField]
	private LayerMask tacticalMapClickLayerMask;

	/// <summary>
	/// Set by StopClickEventPropagation while a receiver handles a SendMessage; reset at the start
	/// of each click dispatch and checked after every receiver.
	/// </summary>
	private bool stopClickEventPropagation;

	private bool stopMouseWheelEventPropagation;

	/// <summary>
	/// Hits recorded on button down and replayed on button up; the field is null between a button
	/// up and the next button down.
	/// </summary>
	private List<ClickDownInfo> leftClickInfos;

	private List<ClickDownInfo> rightClickInfos;

	private List<ClickDownInfo> middleClickInfos;

	/// <summary>
	/// Maps pseudo-button names used in controller bindings to an axis and direction. When Positive
	/// is false the button counts as down at axis &lt;= -axisValueThreshold; when true, at axis
	/// &gt;= axisValueThreshold.
	/// </summary>
	private readonly Dictionary<StaticString, InputManager.AxisButtonConfig> axisButtonConfigs = new Dictionary<StaticString, InputManager.AxisButtonConfig>
	{
		{ (StaticString)"LT", new InputManager.AxisButtonConfig { Axis = InputAxis.LeftTrigger, Positive = true } },
		{ (StaticString)"RT", new InputManager.AxisButtonConfig { Axis = InputAxis.RightTrigger } },
		{ (StaticString)"DPadLeft", new InputManager.AxisButtonConfig { Axis = InputAxis.DPadHorizontal } },
		{ (StaticString)"DPadRight", new InputManager.AxisButtonConfig { Axis = InputAxis.DPadHorizontal, Positive = true } },
		{ (StaticString)"DPadDown", new InputManager.AxisButtonConfig { Axis = InputAxis.DPadVertical } },
		{ (StaticString)"DPadUp", new InputManager.AxisButtonConfig { Axis = InputAxis.DPadVertical, Positive = true } },
		{ (StaticString)"LeftStickLeft", new InputManager.AxisButtonConfig { Axis = InputAxis.LeftStickHorizontal } },
		{ (StaticString)"LeftStickRight", new InputManager.AxisButtonConfig { Axis = InputAxis.LeftStickHorizontal, Positive = true } },
		{ (StaticString)"LeftStickDown", new InputManager.AxisButtonConfig { Axis = InputAxis.LeftStickVertical } },
		{ (StaticString)"LeftStickUp", new InputManager.AxisButtonConfig { Axis = InputAxis.LeftStickVertical, Positive = true } },
		{ (StaticString)"RightStickLeft", new InputManager.AxisButtonConfig { Axis = InputAxis.RightStickHorizontal } },
		{ (StaticString)"RightStickRight", new InputManager.AxisButtonConfig { Axis = InputAxis.RightStickHorizontal, Positive = true } },
		{ (StaticString)"RightStickDown", new InputManager.AxisButtonConfig { Axis = InputAxis.RightStickVertical } },
		{ (StaticString)"RightStickUp", new InputManager.AxisButtonConfig { Axis = InputAxis.RightStickVertical, Positive = true } }
	};

	/// <summary>
	/// Kept across frames so Update_CustomControls can compare each pseudo-button with its state in
	/// the previous frame.
	/// </summary>
	private Dictionary<StaticString, InputManager.CustomButtonStatus> axisButtonStatuses = new Dictionary<StaticString, InputManager.CustomButtonStatus>();

	private StaticString[] xbcControlToRegistryPath;

	/// <summary>
	/// Registry bindings list alternatives split by this character, e.g. "LeftControl+S F5" gives
	/// the alternatives [LeftControl, S] and [F5].
	/// </summary>
	private readonly char inputsSeparator = ' ';

	/// <summary>
	/// Splits one alternative into keys that must act together, e.g. "LeftControl+S" gives
	/// LeftControl and S.
	/// </summary>
	private readonly char simultaneousInputsSeparator = '+';

	[SerializeField]
	private Texture2D roomPowerToggleCursorTexture;

	[SerializeField]
	private float roomSwitchCooldown;

	[SerializeField]
	private float heroSwitchToFocusTime;

	[SerializeField]
	private float roomSwitchMaxDist;

	[SerializeField]
	private float camOffsetMinValue;

	/// <summary>
	/// Dead zone for analog axes, used both for pseudo-buttons and by GetAxisValue.
	/// </summary>
	[SerializeField]
	private float axisValueThreshold;

	[SerializeField]
	private string xboxOneControllerName;

	[SerializeField]
	private bool debug;

	private bool manageMode;

	private bool previousManageMode;

	private string heroSwitchButtonName;

	private float heroSwitchDuration;

	private bool previousDPadLeftInput;

	private bool previousDPadRightInput;

	private bool previousDPadDownInput;

	private bool previousDPadUpInput;

	private HeroListPanel heroListPanel;

	private Album album;

	private IGameCameraService gameCameraManager;

	private IGameEventService gameEventManager;

	private IGameControlService gameControlManager;

	private InputMode mode;

	private bool isServiceReady;

	/// <summary>
	/// Parsed bindings keyed by registry path. Paths with no value are cached as null, so the
	/// registry is not read for them again until ClearCachedInputs empties the cache.
	/// </summary>
	private Dictionary<StaticString, StaticString[][]> inputsMapping = new Dictionary<StaticString, StaticString[][]>();

	/// <summary>
	/// Controls whose Down was already returned by GetControlDown this frame; emptied in
	/// LateUpdate.
	/// </summary>
	private List<Control> frameConsumedControlDown = new List<Control>();

	private InteractivityLockedPanel interactivityLockedPanel;

	private XboxModalErrorPanel xboxErrorModalPanel;

	/// <summary>
	/// Raw axis values read this frame, keyed by Unity axis name; emptied in LateUpdate so each
	/// frame reads fresh values.
	/// </summary>
	private Dictionary<StaticString, float> cachedAxisValues = new Dictionary<StaticString, float>();

	private Dictionary<StaticString, Dictionary<ControlStatus, bool>> cachedXBoxButtonStatuses = new Dictionary<StaticString, Dictionary<ControlStatus, bool>>();

	/// <summary>
	/// Per-frame result cache for GetControlStatus; LateUpdate empties the inner dictionaries but
	/// keeps them, so they are reused rather than reallocated.
	/// </summary>
	private Dictionary<Control, Dictionary<ControlStatus, bool>> cachedControlStatuses = new Dictionary<Control, Dictionary<ControlStatus, bool>>(new ControlEqualityComparer());

	private Dictionary<string, KeyCode> stringToKeyCode;

	/// <summary>
	/// Scratch fields reused by GetControlStatus while it walks the bindings of one control.
	/// </summary>
	private StaticString[][] _inputs;

	private StaticString[] _simultaneousInputs;

	private StaticString _simultaneousInput;

	/// <summary>
	/// Distinct reasons currently locking interactivity; controls stay blocked while the list is
	/// not empty.
	/// </summary>
	private List<InteractivityLockReason> interactivityLockReasons = new List<InteractivityLockReason>();

	/// <summary>
	/// Unity axis name for each requested axis, filled once per axis by GetInputAxisString.
	/// </summary>
	private Dictionary<InputAxis, StaticString> inputAxisStrings = new Dictionary<InputAxis, StaticString>();

	public event InputModeSelectedEventHandler OnInputModeSelected;

	public ControlScheme CurrentControlScheme { get; set; }

	public bool KeyboardShortcutEnabled { get; private set; }

	public string KeyboardLayoutName { get; private set; }

	public bool EdgeScrollingEnabled { get; private set; }

	public float EdgeScrollingBordersWidth { get; private set; }

	public bool BlockControls { get; set; }

	public List<ClickDownInfo> LeftClickInfos
	{
		get
		{
			return this.leftClickInfos;
		}
	}

	public List<ClickDownInfo> RightClickInfos
	{
		get
		{
			return this.rightClickInfos;
		}
	}

	public List<ClickDownInfo> MiddleClickInfos
	{
		get
		{
			return this.middleClickInfos;
		}
	}

	public List<InteractivityLockReason> InteractivityLockReasons
	{
		get
		{
			return this.interactivityLockReasons;
		}
	}

	[DllImport("user32.dll", EntryPoint = "GetKeyboardLayoutName")]
	private static extern long GetKeyboardLayoutName(StringBuilder pwszKLID);

	/// <summary>
	/// Returns the layout-specific binding when it exists and has at least one alternative,
	/// otherwise the Default binding, which may itself be null when the registry holds nothing for
	/// it.
	/// </summary>
	private StaticString[][] GetKeyboardInputs(Control control)
	{
		if (this.controlToRegistryPath == null)
		{
			string[] names = Enum.GetNames(typeof(Control));
			Control[] values = (Control[])Enum.GetValues(typeof(Control));
			this.controlToRegistryPath = new StaticString[names.Length];
			for (int index = 0; index < names.Length; index++)
			{
				// Guards the assumption that each enum value equals its position, since
				// (int)control is later used as the array index.
				Cyrotor.Diagnostics.Assert((int)values[index] == index);
				this.controlToRegistryPath[index] = (StaticString)((string)InputManager.KeyboardControlsBaseRegistryPath + "Default/" + values[index]);
			}
			this.controlKBLToRegistryPath = new StaticString[names.Length];
			for (int index = 0; index < names.Length; index++)
			{
				Cyrotor.Diagnostics.Assert((int)values[index] == index);
				this.controlKBLToRegistryPath[index] = (StaticString)((string)InputManager.KeyboardControlsBaseRegistryPath + "KBL_" + this.KeyboardLayoutName + "/" + values[index]);
			}
		}
		StaticString[][] layoutInputs = this.GetInputsFromPath(this.controlKBLToRegistryPath[(int)control]);
		if (layoutInputs != null && layoutInputs.Length > 0)
		{
			return layoutInputs;
		}
		return this.GetInputsFromPath(this.controlToRegistryPath[(int)control]);
	}

	public void EnableKeyboardShortcuts()
	{
		this.KeyboardShortcutEnabled = true;
	}

	public void DisableKeyboardShortcuts()
	{
		this.KeyboardShortcutEnabled = false;
	}

	public void StopClickEventPropagation()
	{
		if (this.debug)
		{
			Cyrotor.Diagnostics.LogWarning("StopClickEventPropagation", new object[0]);
		}
		this.stopClickEventPropagation = true;
	}

	/// <summary>
	/// Picks the layer mask for the tactical map or the normal view, casts a ray through the mouse
	/// position and stores every hit nearest first in the caller's field through ref. Each collider
	/// then gets eventName with its ClickDownInfo until a receiver calls StopClickEventPropagation.
	/// The whole hit list is kept even when propagation stops early, and the click up replays from
	/// it.
	/// </summary>
	private void TriggerClickDownEvent(string eventName, ref List<ClickDownInfo> clickInfosContainer)
	{
		this.stopClickEventPropagation = false;
		LayerMask layerMask = this.gameCameraManager.IsTacticalMapActive() ? this.tacticalMapClickLayerMask : this.gameMouseClickLayerMask;
		RaycastHit[] hits = Physics.RaycastAll(this.gameCameraManager.ScreenPointToRay(UnityEngine.Input.mousePosition), float.PositiveInfinity, layerMask);
		// RaycastAll returns hits in no set order; sorting by distance lets the nearest collider
		// handle the click first and stop the rest.
		Array.Sort<RaycastHit>(hits, (RaycastHit hitInfo1, RaycastHit hitInfo2) => hitInfo1.distance.CompareTo(hitInfo2.distance));
		if (this.debug)
		{
			Cyrotor.Diagnostics.LogWarning(eventName + " > " + hits.Length + " hits", new object[0]);
		}
		clickInfosContainer = new List<ClickDownInfo>();
		int hitIndex = 0;
		foreach (RaycastHit hit in hits)
		{
			// Count before Add gives each hit its position 0..n-1, and hits.Length gives the
			// total.
			ClickDownInfo clickInfo = new ClickDownInfo(hit.collider, hit.point, clickInfosContainer.Count, hits.Length);
			clickInfosContainer.Add(clickInfo);
		}
		foreach (ClickDownInfo clickInfo in clickInfosContainer)
		{
			if (this.debug)
			{
				Cyrotor.Diagnostics.Log(eventName + "@" + hitIndex + "=" + clickInfo.HitCollider.name + " @" + clickInfo.WorldPosition, new object[0]);
			}
			clickInfo.HitCollider.SendMessage(eventName, clickInfo, SendMessageOptions.DontRequireReceiver);
			hitIndex++;
			if (this.stopClickEventPropagation)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Replays the button up to the colliders recorded at button down, in the same nearest-first
	/// order, wrapping each record in a ClickUpInfo with the current drag state. Setting the field
	/// to null afterwards means a later button up with no new button down sends nothing.
	/// </summary>
	private void TriggerClickUpEvent(string eventName, ref List<ClickDownInfo> clickInfosContainer)
	{
		if (this.debug)
		{
			Cyrotor.Diagnostics.LogWarning(eventName + " > " + clickInfosContainer.Count + " hits", new object[0]);
		}
		this.stopClickEventPropagation = false;
		// Read once so every receiver of this release sees the same drag state.
		bool isDragging = SingletonManager.Get<CameraDragSupport>(true).IsDragging;
		foreach (ClickDownInfo clickInfo in clickInfosContainer)
		{
			// Unity's overloaded null check also skips colliders destroyed between button down and
			// button up.
			if (clickInfo.HitCollider != null)
			{
				if (this.debug)
				{
					Cyrotor.Diagnostics.Log(eventName + "@" + clickInfo.Index + "=" + clickInfo.HitCollider.name, new object[0]);
				}
				clickInfo.HitCollider.SendMessage(eventName, new ClickUpInfo(clickInfo, isDragging), SendMessageOptions.DontRequireReceiver);
				if (this.stopClickEventPropagation)
				{
					break;
				}
			}
		}
		clickInfosContainer = null;
	}

	public void StopMouseWheelEventPropagation()
	{
		if (this.debug)
		{
			Cyrotor.Diagnostics.LogWarning("StopMouseWheelEventPropagation", new object[0]);
		}
		this.stopMouseWheelEventPropagation = true;
	}

	/// <summary>
	/// Same raycast and nearest-first order as a click, but sends the event with no payload and
	/// stores nothing, since the wheel has no matching release.
	/// </summary>
	private void TriggerMouseWheelEvent(string eventName)
	{
		LayerMask layerMask = this.gameCameraManager.IsTacticalMapActive() ? this.tacticalMapClickLayerMask : this.gameMouseClickLayerMask;
		RaycastHit[] hits = Physics.RaycastAll(this.gameCameraManager.ScreenPointToRay(UnityEngine.Input.mousePosition), float.PositiveInfinity, layerMask);
		Array.Sort<RaycastHit>(hits, (RaycastHit hitInfo1, RaycastHit hitInfo2) => hitInfo1.distance.CompareTo(hitInfo2.distance));
		this.stopMouseWheelEventPropagation = false;
		foreach (RaycastHit hit in hits)
		{
			hit.collider.SendMessage(eventName, SendMessageOptions.DontRequireReceiver);
			if (this.stopMouseWheelEventPropagation)
			{
				break;
			}
		}
	}

	/// <summary>
	/// A right click leaves room power toggle mode; other buttons and modes are ignored here.
	/// </summary>
	private void OnInGameClickDown(Cyrotor.Unity.View.MouseButton mouseButton)
	{
		if (this.gameControlManager.RoomPowerMode && mouseButton == Cyrotor.Unity.View.MouseButton.Right)
		{
			this.gameControlManager.SetRoomPowerToggleMode(false);
		}
	}

	/// <summary>
	/// Button-down and wheel events are sent only when AgeManager.IsMouseCovered is false, but
	/// button-up events are sent either way. A press started in the world and released over another
	/// element therefore still gets its up event, as long as a down list was recorded.
	/// </summary>
	private void Update_MouseEvents()
	{
		if (this.CurrentControlScheme != ControlScheme.MouseKeyboard)
		{
			return;
		}
		if (!AgeManager.IsMouseCovered)
		{
			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
				this.TriggerClickDownEvent("OnLeftClickDown", ref this.leftClickInfos);
			}
			if (UnityEngine.Input.GetMouseButtonDown(1))
			{
				this.TriggerClickDownEvent("OnRightClickDown", ref this.rightClickInfos);
			}
			if (UnityEngine.Input.GetMouseButtonDown(2))
			{
				this.TriggerClickDownEvent("OnMiddleClickDown", ref this.middleClickInfos);
			}
			float mouseWheel = UnityEngine.Input.GetAxis("MouseWheel");
			if (mouseWheel != 0f)
			{
				// A positive wheel delta means scrolling up, a negative one down; zero sends
				// nothing.
				this.TriggerMouseWheelEvent(mouseWheel > 0f ? "OnMouseWheelUp" : "OnMouseWheelDown");
			}
		}
		if (UnityEngine.Input.GetMouseButtonUp(0) && this.leftClickInfos != null)
		{
			this.TriggerClickUpEvent("OnLeftClickUp", ref this.leftClickInfos);
		}
		if (UnityEngine.Input.GetMouseButtonUp(1) && this.rightClickInfos != null)
		{
			this.TriggerClickUpEvent("OnRightClickUp", ref this.rightClickInfos);
		}
		if (UnityEngine.Input.GetMouseButtonUp(2) && this.middleClickInfos != null)
		{
			this.TriggerClickUpEvent("OnMiddleClickUp", ref this.middleClickInfos);
		}
	}

	/// <summary>
	/// Same lazy path table as GetKeyboardInputs, but with a single path per control and no
	/// layout-specific variant.
	/// </summary>
	private StaticString[][] GetXBCInputs(Control control)
	{
		if (this.xbcControlToRegistryPath == null)
		{
			string[] names = Enum.GetNames(typeof(Control));
			Control[] values = (Control[])Enum.GetValues(typeof(Control));
			this.xbcControlToRegistryPath = new StaticString[names.Length];
			for (int index = 0; index < names.Length; index++)
			{
				Cyrotor.Diagnostics.Assert((int)values[index] == index);
				this.xbcControlToRegistryPath[index] = (StaticString)((string)InputManager.xBoxOneControlsBaseRegistryPath + values[index]);
			}
		}
		return this.GetInputsFromPath(this.xbcControlToRegistryPath[(int)control]);
	}

	/// <summary>
	/// Gives each axis pseudo-button a digital state for this frame. For example, with a threshold
	/// of 0.5, LT reading 0.2 then 0.7 sets JustDown on the second frame; at 0.7 again JustDown
	/// turns false while CurrentlyDown stays true, and dropping to 0.1 sets JustUp.
	/// </summary>
	private void Update_CustomControls()
	{
		if (this.CurrentControlScheme != ControlScheme.XBoxController)
		{
			return;
		}
		// One value reused for each entry; all three fields are assigned in every pass, so nothing
		// carries over between buttons.
		InputManager.CustomButtonStatus newStatus = default(InputManager.CustomButtonStatus);
		Dictionary<StaticString, InputManager.AxisButtonConfig>.Enumerator enumerator = this.axisButtonConfigs.GetEnumerator();
		while (enumerator.MoveNext())
		{
			StaticString buttonName = enumerator.Current.Key;
			InputManager.AxisButtonConfig config = enumerator.Current.Value;
			InputManager.CustomButtonStatus previousStatus;
			// The first time a button is seen, its previous state is all false, so an axis already
			// held at that point reports JustDown once.
			if (!this.axisButtonStatuses.TryGetValue(buttonName, out previousStatus))
			{
				previousStatus = new InputManager.CustomButtonStatus();
				this.axisButtonStatuses.Add(buttonName, previousStatus);
			}
			bool wasDown = previousStatus.CurrentlyDown;
			StaticString axisName = this.GetInputAxisString(config.Axis);
			newStatus.CurrentlyDown = config.Positive ? this.GetAxis(axisName) >= this.axisValueThreshold : this.GetAxis(axisName) <= -this.axisValueThreshold;
			newStatus.JustDown = !wasDown && newStatus.CurrentlyDown;
			newStatus.JustUp = wasDown && !newStatus.CurrentlyDown;
			this.axisButtonStatuses[buttonName] = newStatus;
		}
	}

	private void UpdateAllowedJoysticks(bool useSigningJoystick = false)
	{
	}

	/// <summary>
	/// Fetches the modal error panel lazily. When a gamepad is detected it hides the panel;
	/// otherwise it shows the no-controller message and pauses the game if pausing is allowed right
	/// now.
	/// </summary>
	private void XboxUserService_OnGamepadsChanged(object sender, GamepadsChangedEventArgs e)
	{
		if (this.xboxErrorModalPanel == null)
		{
			this.xboxErrorModalPanel = SingletonManager.Get<XboxModalErrorPanel>(false);
		}
		if (this.xboxErrorModalPanel == null)
		{
			return;
		}
		if (e.IsAnyGamepadDetected)
		{
			((Cyrotor.Unity.Gui.GuiPanel)this.xboxErrorModalPanel).Hide(false);
			// Dropping the reference makes the next event fetch the panel again.
			this.xboxErrorModalPanel = null;
		}
		else
		{
			this.xboxErrorModalPanel.Display("%XboxNoControllers", "%XboxModalErrorPanelTitle");
			if (this.gameControlManager.CanPauseGame(null, false))
			{
				this.gameControlManager.SetGamePause(true, false);
			}
		}
		this.UpdateAllowedJoysticks(false);
	}

	private void UsersManager_OnControllerPairingChanged(string controllerType, ulong controllerId, User previousUser, User user)
	{
		this.UpdateAllowedJoysticks(false);
	}

	private void UsersManager_OnUserSignOut(int id)
	{
		this.UpdateAllowedJoysticks(false);
	}

	private void UsersManager_OnUserSignIn(int id)
	{
		this.UpdateAllowedJoysticks(false);
	}

	private void XboxOneInput_OnGamepadStateChanged(uint ctrlIndex, bool isConnected)
	{
		this.UpdateAllowedJoysticks(false);
	}

	/// <summary>
	/// Each BindService yield waits until its dependency is available and then runs its callback.
	/// The order matters: platformManager must be set before its event is subscribed, and
	/// gameEventManager before OnInGameClickDown is subscribed. The service registers itself and
	/// sets isServiceReady only at the end, so Update is skipped until all of this has run.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		base.SetLastError(0, "Waiting for service dependencies...");
		yield return base.BindService<IGameCameraService>(delegate(IGameCameraService service)
		{
			this.gameCameraManager = service;
		});
		yield return base.BindService<IGameEventService>(delegate(IGameEventService service)
		{
			this.gameEventManager = service;
		});
		yield return base.BindService<IGameControlService>(delegate(IGameControlService service)
		{
			this.gameControlManager = service;
		});
		IPlatformService platformManager = null;
		yield return base.BindService<IPlatformService>(delegate(IPlatformService service)
		{
			platformManager = service;
		});
		platformManager.OnCurrentUserChanged += this.PlatformService_OnCurrentUserChangedButNotRetrieved;
		if (Services.GetService<IXboxUserService>() != null)
			Services.GetService<IXboxUserService>().OnGamepadsChanged += this.XboxUserService_OnGamepadsChanged;
		// The registry flag chooses the scheme; with the controller scheme the cursor is hidden
		// and locked, otherwise it is shown and confined to the window.
		this.CurrentControlScheme = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(InputManager.EnableXBoxControllerRegistryPath) ? ControlScheme.XBoxController : ControlScheme.MouseKeyboard;
		UnityEngine.Cursor.visible = this.CurrentControlScheme == ControlScheme.MouseKeyboard;
		UnityEngine.Cursor.lockState = UnityEngine.Cursor.visible ? CursorLockMode.Confined : CursorLockMode.Locked;
		Cyrotor.Diagnostics.Log("CurrentControlScheme: " + this.CurrentControlScheme, new object[0]);
		// Edge scrolling defaults to on but is forced off with the controller scheme.
		this.EdgeScrollingEnabled = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(this.edgeScrollingEnabledRegistryPath, true) && this.CurrentControlScheme != ControlScheme.XBoxController;
		this.EdgeScrollingBordersWidth = Cyrotor.Unity.Framework.Application.Registry.GetValue<float>(this.edgeScrollingBordersWidthRegistryPath);
		this.EnableKeyboardShortcuts();
		this.gameEventManager.OnInGameClickDown += this.OnInGameClickDown;
		StringBuilder keyboardLayoutNameBuilder = new StringBuilder(InputManager.KL_NAMELENGTH);
		// Queried only on Windows. Elsewhere the builder stays empty, so layout-specific paths
		// become "Settings/Controls/Keyboard/KBL_/<Control>".
		if (System.OperatingSystem.IsWindows()) InputManager.GetKeyboardLayoutName(keyboardLayoutNameBuilder);
		this.KeyboardLayoutName = keyboardLayoutNameBuilder.ToString();
		Cyrotor.Diagnostics.Log("Keyboard layout name: " + this.KeyboardLayoutName, new object[0]);
		Services.AddService<IInputService>(this);
		this.isServiceReady = true;
	}

	private void PlatformService_OnCurrentUserChangedButNotRetrieved(object sender, EventArgs e)
	{
		this.UpdateAllowedJoysticks(true);
	}

	/// <summary>
	/// Stores the mode, then raises OnInputModeSelected if anyone is subscribed.
	/// </summary>
	public void SetInputMode(InputMode mode)
	{
		this.mode = mode;
		if (this.OnInputModeSelected != null)
		{
			this.OnInputModeSelected();
		}
	}

	public InputMode GetInputMode()
	{
		return this.mode;
	}

	/// <summary>
	/// Reads and parses a binding once, then returns the cached result. For example "A B+C" parses
	/// to [[A], [B, C]]; an empty or missing value caches and returns null.
	/// </summary>
	private StaticString[][] GetInputsFromPath(StaticString registryPath)
	{
		if (!this.inputsMapping.ContainsKey(registryPath))
		{
			string value = Cyrotor.Unity.Framework.Application.Registry.GetValue(registryPath);
			if (string.IsNullOrEmpty(value))
			{
				this.inputsMapping.Add(registryPath, null);
			}
			else
			{
				string[] inputs = value.Split(new char[] { this.inputsSeparator });
				StaticString[][] mapping = new StaticString[inputs.Length][];
				for (int index = 0; index < inputs.Length; index++)
				{
					string[] simultaneousInputs = inputs[index].Split(new char[] { this.simultaneousInputsSeparator });
					mapping[index] = new StaticString[simultaneousInputs.Length];
					for (int inputIndex = 0; inputIndex < simultaneousInputs.Length; inputIndex++)
					{
						mapping[index][inputIndex] = (StaticString)simultaneousInputs[inputIndex];
					}
				}
				this.inputsMapping.Add(registryPath, mapping);
			}
		}
		return this.inputsMapping[registryPath];
	}

	public bool GetControl(Control control)
	{
		return this.GetControlStatus(control, ControlStatus.Pressed);
	}

	/// <summary>
	/// Hands out a Down once per frame: the first caller that sees it gets true and marks the
	/// control consumed, and later callers get false until LateUpdate clears the list. GetControl
	/// and GetControlUp do not consume.
	/// </summary>
	public bool GetControlDown(Control control)
	{
		bool isDown = this.GetControlStatus(control, ControlStatus.Down);
		if (isDown)
		{
			if (this.frameConsumedControlDown.Contains(control))
			{
				if (this.debug)
				{
					Cyrotor.Diagnostics.LogWarning("Already consumed {0} control down", new object[] { control.ToString() });
				}
				return false;
			}
			if (this.debug)
			{
				Cyrotor.Diagnostics.Log("Consuming {0} control down", new object[] { control.ToString() });
			}
			this.frameConsumedControlDown.Add(control);
		}
		return isDown;
	}

	/// <summary>
	/// Runs after the frame's Update calls and resets all per-frame state, so the next frame's
	/// queries read the hardware again.
	/// </summary>
	private void LateUpdate()
	{
	    this.frameConsumedControlDown.Clear();
	    this.cachedAxisValues.Clear();
	    Dictionary<StaticString, Dictionary<ControlStatus, bool>>.Enumerator enumerator = this.cachedXBoxButtonStatuses.GetEnumerator();
	    while (enumerator.MoveNext())
	    {
	        enumerator.Current.Value.Clear();
	    }
	    Dictionary<Control, Dictionary<ControlStatus, bool>>.Enumerator enumerator2 = this.cachedControlStatuses.GetEnumerator();
	    while (enumerator2.MoveNext())
	    {
	        enumerator2.Current.Value.Clear();
	    }
	}

	public bool GetControlUp(Control control)
	{
		return this.GetControlStatus(control, ControlStatus.Up);
	}

	/// <summary>
	/// Returns false without caching while BlockControls is set. Otherwise it checks each
	/// alternative of the control's binding and returns true as soon as one matches, caching the
	/// result, including false, for this control and status until LateUpdate.
	/// </summary>
	private bool GetControlStatus(Control control, ControlStatus controlStatus)
	{
		if (this.BlockControls)
		{
			return false;
		}
		Dictionary<ControlStatus, bool> statuses = null;
		if (!this.cachedControlStatuses.TryGetValue(control, out statuses))
		{
			statuses = new Dictionary<ControlStatus, bool>(new ControlStatusEqualityComparer());
			this.cachedControlStatuses.Add(control, statuses);
		}
		bool result = false;
		if (!statuses.TryGetValue(controlStatus, out result))
		{
			int matchingCount;
			int heldCount;
			bool matching;
			bool held;
			switch (this.CurrentControlScheme)
			{
			case ControlScheme.MouseKeyboard:
				this._inputs = this.GetKeyboardInputs(control);
				if (this._inputs == null || this._inputs.Length == 0)
				{
					break;
				}
				for (int index = 0; index < this._inputs.Length; index++)
				{
					this._simultaneousInputs = this._inputs[index];
					matchingCount = 0;
					heldCount = 0;
					int inputCount = this._simultaneousInputs.Length;
					for (int inputIndex = 0; inputIndex < inputCount; inputIndex++)
					{
						this._simultaneousInput = this._simultaneousInputs[inputIndex];
						// The stored binding name is converted to a Unity KeyCode by name.
						KeyCode keyCode = Extensions.ToEnum<KeyCode>(this._simultaneousInput);
						held = UnityEngine.Input.GetKey(keyCode);
						switch (controlStatus)
						{
						case ControlStatus.Down:
							matching = UnityEngine.Input.GetKeyDown(keyCode);
							break;
						case ControlStatus.Up:
							matching = UnityEngine.Input.GetKeyUp(keyCode);
							break;
						default:
							matching = held;
							break;
						}
						if (matching)
						{
							matchingCount++;
						}
						if (held)
						{
							heldCount++;
						}
					}
					// For Down on a chord, every key must be held and at least one must have been
					// pressed this frame. Pressing LeftControl and then S fires on the frame S
					// goes down, without both going down in the same frame. Single keys, Pressed
					// and Up need every input to match the status, so Up on a chord fires only
					// when all its keys are released in the same frame.
					if (controlStatus == ControlStatus.Down && inputCount > 1)
					{
						if (heldCount == inputCount && matchingCount > 0)
						{
							result = true;
							break;
						}
					}
					else if (matchingCount == inputCount)
					{
						result = true;
						break;
					}
				}
				break;
			case ControlScheme.XBoxController:
				this._inputs = this.GetXBCInputs(control);
				if (this._inputs == null || this._inputs.Length == 0)
				{
					break;
				}
				for (int index = 0; index < this._inputs.Length; index++)
				{
					this._simultaneousInputs = this._inputs[index];
					matchingCount = 0;
					heldCount = 0;
					for (int inputIndex = 0; inputIndex < this._simultaneousInputs.Length; inputIndex++)
					{
						this._simultaneousInput = this._simultaneousInputs[inputIndex];
						// Names listed in axisButtonConfigs are read from axisButtonStatuses,
						// which Update_CustomControls fills earlier in Update; every other name is
						// treated as a Unity input manager button.
						if (this.axisButtonConfigs.ContainsKey(this._simultaneousInput))
						{
							held = this.axisButtonStatuses[this._simultaneousInput].CurrentlyDown;
							switch (controlStatus)
							{
							case ControlStatus.Down:
								matching = this.axisButtonStatuses[this._simultaneousInput].JustDown;
								break;
							case ControlStatus.Up:
								matching = this.axisButtonStatuses[this._simultaneousInput].JustUp;
								break;
							default:
								matching = held;
								break;
							}
						}
						else
						{
							held = UnityEngine.Input.GetButton((string)this._simultaneousInput);
							switch (controlStatus)
							{
							case ControlStatus.Down:
								matching = UnityEngine.Input.GetButtonDown((string)this._simultaneousInput);
								break;
							case ControlStatus.Up:
								matching = UnityEngine.Input.GetButtonUp((string)this._simultaneousInput);
								break;
							default:
								matching = held;
								break;
							}
						}
						if (matching)
						{
							matchingCount++;
						}
						if (held)
						{
							heldCount++;
						}
					}
					// Same chord rule as the keyboard branch: all held plus at least one newly
					// pressed for Down, otherwise all inputs must match.
					if (controlStatus == ControlStatus.Down && this._simultaneousInputs.Length > 1)
					{
						if (heldCount == this._simultaneousInputs.Length && matchingCount > 0)
						{
							result = true;
							break;
						}
					}
					else if (matchingCount == this._simultaneousInputs.Length)
					{
						result = true;
						break;
					}
				}
				break;
			}
			// Cached even when false, and for schemes with no branch above, so repeated queries in
			// one frame skip the evaluation.
			statuses.Add(controlStatus, result);
		}
		return result;
	}

	/// <summary>
	/// Reads each Unity axis at most once per frame; the value is cached by name until LateUpdate.
	/// </summary>
	private float GetAxis(StaticString axisName)
	{
		float value = 0f;
		if (!this.cachedAxisValues.TryGetValue(axisName, out value))
		{
			value = UnityEngine.Input.GetAxis((string)axisName);
			this.cachedAxisValues.Add(axisName, value);
		}
		return value;
	}

	/// <summary>
	/// Applies the dead zone. With a threshold of 0.2, a raw value of 0.15 returns 0 and -0.3
	/// returns -0.3; while controls are blocked it always returns 0.
	/// </summary>
	public float GetAxisValue(InputAxis axis)
	{
		if (this.BlockControls)
		{
			return 0f;
		}
		StaticString axisName = this.GetInputAxisString(axis);
		float value = this.GetAxis(axisName);
		if (Mathf.Abs(value) >= this.axisValueThreshold)
		{
			return value;
		}
		return 0f;
	}

	/// <summary>
	/// Nothing runs before BindServices has finished or while the application lacks focus.
	/// Pseudo-button states are updated before anything else in Update reads controls.
	/// </summary>
	private void Update()
	{
		if (!this.isServiceReady)
		{
			return;
		}
		if (!Cyrotor.Unity.Framework.Application.HasFocus)
		{
			return;
		}
		if (this.CurrentControlScheme == ControlScheme.XBoxController)
		{
			this.Update_CustomControls();
		}
		if (this.CurrentControlScheme == ControlScheme.MouseKeyboard)
		{
			this.Update_MouseEvents();
		}
		// Uses GetControlDown, so this consumes the ToggleGui down for the frame; it switches the
		// camera on each AgeRenderer found.
		if (this.CurrentControlScheme == ControlScheme.MouseKeyboard && this.GetControlDown(Control.ToggleGui))
		{
			AgeRenderer[] renderers = UnityEngine.Object.FindObjectsOfType<AgeRenderer>();
			foreach (AgeRenderer ageRenderer in renderers)
			{
				Camera rendererCamera = ageRenderer.GetComponent<Camera>();
				rendererCamera.enabled = !rendererCamera.enabled;
			}
		}
	}

	/// <summary>
	/// Clears parsed bindings so the next query reads the registry again, e.g. after bindings are
	/// edited.
	/// </summary>
	public void ClearCachedInputs()
	{
		if (this.inputsMapping != null)
		{
			this.inputsMapping.Clear();
		}
	}

	/// <summary>
	/// Reasons work like a reference count by kind: the first distinct reason blocks controls and
	/// shows the locked panel, further reasons only add to the list, and a duplicate is ignored
	/// with a warning.
	/// </summary>
	public void LockInteractivity(InteractivityLockReason lockReason)
	{
		Cyrotor.Diagnostics.Log("InputManager.LockInteractivity lockReason={0}", new object[] { lockReason });
		if (this.interactivityLockReasons.Contains(lockReason))
		{
			Cyrotor.Diagnostics.LogWarning("InputManager.LockInteractivity: {0} already used :/", new object[] { lockReason });
			return;
		}
		this.interactivityLockReasons.Add(lockReason);
		if (this.interactivityLockReasons.Count == 1)
		{
			Cyrotor.Diagnostics.Log("InputManager.LockInteractivity > LOCK!", new object[0]);
			this.Lock();
		}
	}

	/// <summary>
	/// Removes one reason; only when none remain are controls unblocked and the panel hidden.
	/// Unknown reasons are ignored with a warning.
	/// </summary>
	public void UnlockInteractivity(InteractivityLockReason lockReason)
	{
		Cyrotor.Diagnostics.Log("InputManager.UnlockInteractivity lockReason={0}", new object[] { lockReason });
		if (!this.interactivityLockReasons.Contains(lockReason))
		{
			Cyrotor.Diagnostics.LogWarning("InputManager.UnlockInteractivity: {0} not currently used :/", new object[] { lockReason });
			return;
		}
		this.interactivityLockReasons.Remove(lockReason);
		if (this.interactivityLockReasons.Count == 0)
		{
			Cyrotor.Diagnostics.Log("InputManager.LockInteractivity > UNLOCK!", new object[0]);
			this.Unlock();
		}
	}

	/// <summary>
	/// Releases the network-loss lock once the online state is anything but offline.
	/// </summary>
	private void NetworkService_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
	{
		if (e.OnlineState != XboxOneOnlineState.Offline && this.interactivityLockReasons.Contains(InteractivityLockReason.NetworkConnectionLost))
		{
			this.UnlockInteractivity(InteractivityLockReason.NetworkConnectionLost);
		}
	}

	/// <summary>
	/// Drops every reason and unblocks, even if no lock was held.
	/// </summary>
	public void ClearAllInteractivityLocks()
	{
		this.interactivityLockReasons.Clear();
		this.Unlock();
	}

	/// <summary>
	/// Shows the panel if one can be found, but blocks controls whether or not it exists.
	/// </summary>
	private void Lock()
	{
		if (this.interactivityLockedPanel == null)
		{
			this.interactivityLockedPanel = SingletonManager.Get<InteractivityLockedPanel>(true);
		}
		if (this.interactivityLockedPanel != null)
		{
			this.interactivityLockedPanel.Show(new object[0]);
		}
		this.BlockControls = true;
	}

	private void Unlock()
	{
		if (this.interactivityLockedPanel == null)
		{
			this.interactivityLockedPanel = SingletonManager.Get<InteractivityLockedPanel>(true);
		}
		if (this.interactivityLockedPanel != null)
		{
			this.interactivityLockedPanel.Hide(false);
		}
		this.BlockControls = false;
	}

	/// <summary>
	/// Releases the network-loss lock when a user sign-out starts.
	/// </summary>
	private void PlatformManager_OnUserSignOutStarted(object sender, UserChangedEventArgs e)
	{
		if (this.interactivityLockReasons.Contains(InteractivityLockReason.NetworkConnectionLost))
		{
			this.UnlockInteractivity(InteractivityLockReason.NetworkConnectionLost);
		}
	}

	/// <summary>
	/// Finds the Unity axis name for an axis and caches it under the requested axis. On Windows 10,
	/// if the first connected joystick whose lowercased name equals xboxOneControllerName is found,
	/// three axes map to other names, e.g. DPadVertical becomes "DPadVerticalWindows10" and
	/// RightTrigger becomes "DPadHorizontal". Because the result is cached, a controller connected
	/// later does not change names already looked up.
	/// </summary>
	private StaticString GetInputAxisString(InputAxis axis)
	{
		StaticString axisString = null;
		if (!this.inputAxisStrings.TryGetValue(axis, out axisString))
		{
			InputAxis requestedAxis = axis;
			if (DungeonsApplication.IsWindows10)
			{
				string[] joystickNames = UnityEngine.Input.GetJoystickNames();
				for (int index = 0; index < joystickNames.Length; index++)
				{
					if (joystickNames[index].ToLower() == this.xboxOneControllerName)
					{
						switch (axis)
						{
						case InputAxis.DPadHorizontal:
							axis = InputAxis.DPadVertical;
							break;
						case InputAxis.DPadVertical:
							axis = InputAxis.DPadVerticalWindows10;
							break;
						case InputAxis.RightTrigger:
							axis = InputAxis.DPadHorizontal;
							break;
						}
						break;
					}
				}
			}
			axisString = new StaticString(axis.ToString());
			this.inputAxisStrings.Add(requestedAxis, axisString);
		}
		return axisString;
	}

	/// <summary>
	/// Switches scheme at runtime: pad mode hides and locks the cursor, while mouse mode shows it
	/// and confines it to the window.
	/// </summary>
	public void SetPadMode(bool enable)
	{
		UnityEngine.Cursor.visible = !enable;
		UnityEngine.Cursor.lockState = enable ? CursorLockMode.Locked : CursorLockMode.Confined;
		this.CurrentControlScheme = enable ? ControlScheme.XBoxController : ControlScheme.MouseKeyboard;
	}

	/// <summary>
	/// Binds a pseudo-button to one direction of an axis; Positive picks which sign counts as
	/// pressed.
	/// </summary>
	private struct AxisButtonConfig
	{
		public InputAxis Axis;

		public bool Positive;
	}

	/// <summary>
	/// Digital state of an axis pseudo-button for the current frame; JustDown and JustUp are true
	/// only on the frame the state changes.
	/// </summary>
	private struct CustomButtonStatus
	{
		public bool CurrentlyDown;

		public bool JustDown;

		public bool JustUp;
	}
}
