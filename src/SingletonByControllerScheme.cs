/*
 * Registers the singleton only when the input service's current control scheme matches the
 * configured one.
 */
using UnityEngine;

using Cyrotor.Unity.Framework;

public class SingletonByControllerScheme : Singleton
{
    [SerializeField]
    private ControlScheme controlScheme;

    private IInputService inputService;

    protected override void Register()
    {
        this.inputService = Services.GetService<IInputService>();
        if (this.inputService.CurrentControlScheme == controlScheme)
            base.Register();
    }

    /// <summary>
    /// Relies on Register having stored inputService, and compares against the scheme that is
    /// current when unregistering.
    /// </summary>
    protected override void Unregister()
    {
        if (this.inputService.CurrentControlScheme == controlScheme)
            base.Unregister();
    }
}
