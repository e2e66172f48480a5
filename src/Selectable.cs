/*
 * Base for controller-navigable objects registered with the SelectableManager singleton. Start
 * waits for the input service and, unless the XBox360 scheme is active, disables the component,
 * which turns Register, Unregister, Select and Confirm into no-ops. Otherwise it loads the
 * category config, hides the object unless KeepDisplayOnStart is set, and registers it when
 * autoRegister is on. Selection goes through the manager; OnSelect and OnUnselect keep IsSelected
 * in step and raise the matching events.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public abstract class Selectable : MonoBehaviour
{
    public delegate void SelectedHandler();

    public delegate void UnselectedHandler();

    [SerializeField]
    protected SelectionCategory category;

    [SerializeField]
    protected bool autoRegister;

    [SerializeField]
    protected bool debug;

    protected SelectableManager _manager;

    protected SelectionCategoryConfig categoryConfig;

    protected bool isBeingDestroyed;

    /// <summary>
    /// -1 is the default sub-category ID, and the Register overload uses the same default.
    /// </summary>
    [SerializeField]
    protected int subCategoryID = -1;

    public bool KeepDisplayOnStart { get; set; }

    public bool IsRegistered { get; protected set; }

    public bool IsDisplayed { get; protected set; }

    public bool IsSelected { get; protected set; }

    public SelectionCategory Category
    {
        get { return this.category; }
    }

    public int SubCategoryID
    {
        get { return this.subCategoryID; }
    }

    public event SelectedHandler OnSelected;

    public event UnselectedHandler OnUnselected;

    public abstract Vector2 Get2DPosition();

    protected virtual IEnumerator Start()
    {
        IInputService inputManager = null;
        // Polls once per frame until the input service exists, so Start may finish several frames
        // late.
        while (inputManager == null)
        {
            inputManager = Services.GetService<IInputService>();
            yield return null;
        }
        if (inputManager.CurrentControlScheme != ControlScheme.XBox360)
        {
            base.enabled = false;
            yield break;
        }
        this.categoryConfig = this.GetManager().GetCategoryConfig(this.category);
        // A manager-level debug flag can turn logging on here, but it never turns it off.
        if (!this.debug && this.GetManager().Debug)
        {
            this.debug = true;
        }
        if (!this.KeepDisplayOnStart)
        {
            this.SetDisplay(false);
        }
        if (this.autoRegister)
        {
            this.Register();
        }
        yield break;
    }

    protected SelectableManager GetManager()
    {
        if (this._manager == null)
        {
            this._manager = SingletonManager.Get<SelectableManager>(true);
        }
        return this._manager;
    }

    public virtual void Register()
    {
        if (!base.enabled)
        {
            return;
        }
        // The IsRegistered check makes repeat calls harmless, so the manager sees each selectable
        // once per registration.
        if (this.IsRegistered)
        {
            return;
        }
        this.GetManager().RegisterSelectable(this);
        this.IsRegistered = true;
    }

    /// <summary>
    /// Stores the new category and sub-category before registering; if the selectable is already
    /// registered, the values are stored but the manager isn't told again.
    /// </summary>
    public void Register(SelectionCategory category, int subCategoryID = -1)
    {
        this.category = category;
        this.subCategoryID = subCategoryID;
        this.Register();
    }

    public virtual void Unregister()
    {
        if (!base.enabled)
        {
            return;
        }
        if (!this.IsRegistered)
        {
            return;
        }
        this.GetManager().UnregisterSelectable(this);
        this.IsRegistered = false;
    }

    public void Select(bool silent = false)
    {
        if (!base.enabled)
        {
            return;
        }
        // The manager decides how the selection is applied; this only forwards it along with the
        // silent flag.
        this.GetManager().Select(this, silent);
    }

    public virtual void OnSelect(bool silent = false)
    {
        if (this.debug)
        {
            Diagnostics.LogWarning("[Selectable] {0} > OnSelect", new object[]{base.name});
        }

        this.IsSelected = true;
        if (this.OnSelected != null)
        {
            this.OnSelected();
        }
    }

    public virtual void OnUnselect()
    {
        if (this.debug)
        {
            Diagnostics.Log("[Selectable] {0} > Unselect", new object[]{base.name});
        }

        this.IsSelected = false;
        if (this.OnUnselected != null)
        {
            this.OnUnselected();
        }
    }

    public virtual void SetDisplay(bool display)
    {
        // Clears KeepDisplayOnStart, so that flag only protects the display state until the next
        // SetDisplay call.
        this.IsDisplayed = display;
        this.KeepDisplayOnStart = false;
    }

    public virtual void Confirm(Control confirmedControl)
    {
        // The base confirm only logs when debugging; the subclasses here call it first and then
        // act.
        if (!base.enabled)
        {
            return;
        }
        if (this.debug)
        {
            Diagnostics.LogWarning("[Selectable] {0} > Confirm", new object[]{base.name});
        }
    }

    /// <summary>
    /// On destroy, unregister myself.
    /// </summary>
    private void OnDestroy()
    {
        this.isBeingDestroyed = true;
        if (this.IsRegistered)
        {
            this.Unregister();
        }
    }
}
