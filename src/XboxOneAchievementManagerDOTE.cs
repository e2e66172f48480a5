/*
 * Supplies the Xbox One achievement manager with a shared event wrapper and with the statistic
 * names taken from the StatisticName enum.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.XboxOne;
using DataPlatform;




    public class XboxOneAchievementManagerDOTE : XboxOneAchievementManager
    {
        #region members
        /// <summary>
        /// A single static Events instance, shared by all manager instances and returned by
        /// GetEventWrapper.
        /// </summary>
        private static Events eventWrapper = new Events();

        #endregion

        #region Protected methods : Abstract or Virtual Methods Implementation

        protected override object GetEventWrapper()
        {
            return eventWrapper;
        }

		/// <summary>
		/// Produces one StaticString per value returned by Enum.GetValues, using each enum member's
		/// name.
		/// </summary>
		protected override StaticString[] GetStatisticNames()
		{
			List<StaticString> tmp = new List<StaticString>();
			Array arr = Enum.GetValues(typeof(StatisticName));
			foreach (StatisticName name in arr)
			{
				tmp.Add(name.ToString());
			}

            return tmp.ToArray();

		}
		#endregion
    }
