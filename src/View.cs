/*
 * A view flagged as static that, once the base load finishes, fetches the runtime and session
 * services and subscribes to session change events. The handler switches on the change action, and
 * login success and login fail share one case.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class View : Cyrotor.Unity.View.View
{
    public View()
    {
        base.Static = true;
    }

    [Cyrotor.Unity.Framework.Service]
    private IRuntimeService RuntimeService { get; set; }

    [Cyrotor.Unity.Framework.Service]
    private ISessionService SessionService { get; set; }

    protected override IEnumerator Load()
    {
        // Base loading finishes before the services are fetched, so the lookups happen only
        // afterwards.
        yield return base.Load();

        this.RuntimeService = Services.GetService<IRuntimeService>();
        this.SessionService = Services.GetService<ISessionService>();

        // If no session service is found, the subscription is skipped and the handler is never
        // called.
        if (this.SessionService != null)
        {
            this.SessionService.SessionChange += new EventHandler<SessionChangeEventArgs>(this.SessionService_SessionChange);
        }
    }

    private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case SessionChangeAction.LoginRequest:
                {
                    break;
                }
            case SessionChangeAction.LoginSuccess:
            case SessionChangeAction.LoginFail:
                {
                    break;
                }
        }
    }
}
