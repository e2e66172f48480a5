/*
 * Decides which DLCs are owned and whether a given object may be used. Init asks Steam, for each
 * DLC, whether any of its app IDs is subscribed, and stores the result on the DLC. GetCheckedDLCs
 * and CheckObjectAvailable call AssertInit, so this runs before results are read.
 * IsObjectAvailable caches its answer per type and name: an object listed by no DLC is available,
 * and one listed by DLCs is available only if at least one of them is owned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

    public class DLCController : MonoBehaviour
    {
        #region Serializable fields

        [SerializeField]
        private DLC[] dlcs;

        #endregion

        #region Fields

        private bool isInitialized = false;

        /// <summary>
        /// Keys are DLCObject values built in IsObjectAvailable. Lookups scan the entries,
        /// comparing type and NameStaticString, rather than using the dictionary's hashing.
        /// </summary>
        private Dictionary<DLCObject, bool> objectsAvailabilityCache = new Dictionary<DLCObject, bool>();

        #endregion

        #region Public methods

        public void Init()
        {
            for (int i = 0; i < this.dlcs.Length; ++i)
            {
                DLC dlc = this.dlcs[i];
                if (dlc.AppIDs.Length < 0)
                {
                    Diagnostics.LogWarning("[Steam] No app ID defined for \"{0}\" DLC on {1} environment, considering DLC as available", dlc.Name, DungeonsApplication.Environment);
                    dlc.SetAvailability(true);
                }
                else
                {
                    bool dlcAvailable = false;
                    // Stops at the first subscribed app ID, so a DLC with several IDs counts as
                    // owned if any one of them is. With no IDs the loop leaves dlcAvailable false.
                    for (int j = 0; j < dlc.AppIDs.Length; ++j)
                    {
                        int appID = dlc.AppIDs[j];
                        dlcAvailable = SteamAPI.SteamApps.BIsSubscribedApp((uint)appID);
                        if (dlcAvailable)
                        {
                            Diagnostics.Log("[Steam] \"{0}\" DLC available thanks to #{1} app", dlc.Name, appID);
                            break;
                        }
                    }

                    if (!dlcAvailable)
                    {
                        Diagnostics.Log("[Steam] \"{0}\" DLC not available", dlc.Name);
                    }
                    dlc.SetAvailability(dlcAvailable);
                }
            }
            // Marks the check as done so AssertInit does not query Steam again; calling Init
            // directly repeats the queries.
            isInitialized = true;
        }

        public void AssertInit()
        {
            if (!this.isInitialized)
            {
                Init();
            }
        }

        public DLC[] GetCheckedDLCs()
        {
            AssertInit();
            return this.dlcs;
        }

        /// <summary>
        /// Returns the cached answer when an entry with the same type and name exists. Otherwise it
        /// computes the answer through CheckObjectAvailable and stores it, so each pair is checked
        /// against the DLC list at most once.
        /// </summary>
        public bool IsObjectAvailable(DLCObjectType objectType, StaticString objectName)
        {
            foreach (KeyValuePair<DLCObject, bool> pair in this.objectsAvailabilityCache)
            {
                if (pair.Key.Type == objectType && pair.Key.NameStaticString == objectName)
                {
                    return pair.Value;
                }
            }
            bool available = this.CheckObjectAvailable(objectType, objectName);
            DLCObject objectInfo = new DLCObject { Type = objectType, Name = objectName };
            this.objectsAvailabilityCache.Add(objectInfo, available);
            return available;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Scans every DLC that lists the object, and the first owned one makes it available.
        /// Example: for an object in DLCs A (not owned) and B (owned), the constraint from A is
        /// logged, then B returns true. If only A lists it the result is false, and if none list it
        /// the result is true.
        /// </summary>
        private bool CheckObjectAvailable(DLCObjectType objectType, StaticString objectName)
        {
            AssertInit();

            bool dlcExists = false;

            for (int i = 0; i < this.dlcs.Length; ++i)
            {
                DLC dlc = this.dlcs[i];
                
                if (dlc.Objects.Any(h =>
                        h.Type == objectType &&
                        h.NameStaticString == objectName))
                {
                    dlcExists = true;
                    if (dlc.IsAvailable())
                    {
                        Diagnostics.Log("[Steam] {0} {1} is available via \"{2}\" DLC", objectType, objectName, dlc.Name);
                        return true;
                    }
                    else
                    {
                        Diagnostics.Log("[Steam] {0} {1} is constrained by \"{2}\" DLC (unavailable)", objectType, objectName, dlc.Name);
                    }
                }
            }

            if (dlcExists)
            {
                // All DLCs containing this object were checked and unavailable
                return false;
            }
            return true;
        }

        #endregion
    }
