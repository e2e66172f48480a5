/*
 * Reuses inactive copies of each prefab instead of creating and destroying them. Instantiate takes
 * a copy from the prefab's pool, or creates a new one and remembers which prefab made it. Recycle
 * deactivates an object, parents it under this component and files it back under that prefab.
 * DelayRecycle queues a Recycle that Update runs once real time passes, and Clear destroys pooled
 * copies and forgets every prefab link.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class GameObjectPoolManager : MonoBehaviour
{
    #region Fields

    private Transform tfm;

    private Dictionary<GameObject, List<GameObject>> goPoolByPfb = new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// Maps each copy to the prefab it came from. An entry is added only when a copy is first
    /// created, so a reused copy keeps its entry.
    /// </summary>
    private Dictionary<GameObject, GameObject> goRecyclingPrefabs = new Dictionary<GameObject, GameObject>();

    private List<DelayedRecycle> delayedRecycles = new List<DelayedRecycle>();

    #endregion

    #region Methods

    private void Awake()
    {
        tfm = GetComponent<Transform>();
    }

    public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parentTfm = null)
    {
        List<GameObject> pool = null;
        if (!goPoolByPfb.TryGetValue(prefab, out pool))
        {
            pool = new List<GameObject>();
            goPoolByPfb.Add(prefab, pool);
        }

        GameObject go = null;
        // A new copy gets its position and rotation from Object.Instantiate; a reused copy has
        // them set just below.
        bool instantiating = pool.Count == 0;
        if (instantiating)
        {
            go = UnityEngine.Object.Instantiate(prefab, position, rotation) as GameObject;
        }
        else
        {
            go = pool.PullAt(0);
        }
        Transform goTfm = go.transform;
        if (!instantiating)
        {
            goTfm.position = position;
            goTfm.rotation = rotation;
        }
        // Scale is reset to the prefab's world scale, which drops any scale change made while the
        // copy was in use. SetParent afterwards keeps the world transform set here.
        goTfm.localScale = prefab.transform.lossyScale;
        goTfm.SetParent(parentTfm);
        go.SetActive(true);

        if (instantiating)
        {
            goRecyclingPrefabs.Add(go, prefab);
        }

        return go;
    }

    public void Recycle(GameObject poolGO)
    {
        // Unity's == treats destroyed objects as null, so a copy destroyed elsewhere ends here.
        if (poolGO == null)
        {
            Cyrotor.Diagnostics.LogError("Unable to recycle: game object is null! (destroyed?)");
            return;
        }

        GameObject recyclingPrefab = null;
        // An object not created by Instantiate here, or one handed out before Clear, is destroyed
        // instead of pooled.
        if (!goRecyclingPrefabs.TryGetValue(poolGO, out recyclingPrefab))
        {			
            Cyrotor.Diagnostics.LogError("Unable to recycle {0}: no recycling prefab found! > destroying game object...", poolGO.name);
            Destroy(poolGO);
            return;
        }

        Transform goTfm = poolGO.transform;
        goTfm.SetParent(tfm);
        poolGO.SetActive(false);

        List<GameObject> pool = null;
        if (!goPoolByPfb.TryGetValue(recyclingPrefab, out pool))
        {
            pool = new List<GameObject>();
            goPoolByPfb.Add(recyclingPrefab, pool);
        }

        pool.Add(poolGO);
    }

    public void Clear()
    {
        var enumerator = goPoolByPfb.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var pool = enumerator.Current.Value;
            for (int i = 0; i < pool.Count; i++)
            {
                var poolGO = pool[i];
                if (poolGO != null)
                    Destroy(poolGO);
            }
            pool.Clear();
        }
        // Copies still in use lose their prefab link here, so recycling them later destroys them.
        goRecyclingPrefabs.Clear();
    }

    #region delayed recycle

    public void DelayRecycle(GameObject poolGO, float delay)
    {
        // The due time uses real time, so it ignores Time.timeScale. Example: a delay of 2
        // requested at 100 s runs on the first Update at or after 102 s.
        delayedRecycles.Add(new DelayedRecycle { PoolGO = poolGO, Time = Time.realtimeSinceStartup + delay });
    }

    private void Update()
    {
        float currentTime = Time.realtimeSinceStartup;
        for (int i = 0; i < delayedRecycles.Count; i++)
        {
            var delayedRecycle = delayedRecycles[i];
            if (currentTime >= delayedRecycle.Time)
            {
                Recycle(delayedRecycle.PoolGO);
                // The i-- keeps the loop on the element that slid into this index.
                delayedRecycles.RemoveAt(i--);
            }
        }
    }

    private struct DelayedRecycle
    {
        public GameObject PoolGO;
        public float Time;
    }

    #endregion

    #endregion
}
