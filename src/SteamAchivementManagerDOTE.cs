/*
 * Extends the Steam achievement manager: after the base services are bound, it subscribes to the
 * runtime service's RuntimeChange event and calls Load again on every runtime change.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;



    public class SteamAchivementManagerDOTE : SteamAchievementManager
    {
        #region Services
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            // The handler is attached inside the callback that BindService passes the runtime
            // service to.
            yield return this.BindService<IRuntimeService>(delegate(IRuntimeService service)
            {
                service.RuntimeChange += new EventHandler<RuntimeChangeEventArgs>(this.RuntimeService_RuntimeChange);
            });
        }
        #endregion

        #region SteamManager
        private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
        {
            this.Load();
        }
        #endregion
    }
