/*
 * Requests sign-in (joystick 0 by default), holds the user change policy, and returns to the main
 * menu with a message.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IXboxGameControlService : IService
{
    UserChangePolicy UserChangePolicy { get; set; }

    void RequestSignIn(uint joystickId = 0U);

    void XboxGoBackToMainMenu(StaticString message, bool ignoreSigningProcedure, bool forceMessage = false, bool killAutoSave = true);
}
