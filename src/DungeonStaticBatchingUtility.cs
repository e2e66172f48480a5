/*
 * Merges the meshes under a dungeon object into one combined mesh per shared rendering setup.
 * Combine picks the source roots and collects the MeshFilters under each root whose objects carry
 * known wall, floor or roof names. ApplyBatchingStrategy then sorts each filter's material slots
 * into BatchingObjectsList categories keyed by material, sub-mesh index, shadow flags and layer.
 * Only after all grouping is done does each category build a combined child object under the root.
 * Building a category clears the sharedMesh of its source filters, so the originals stop drawing
 * but their objects remain.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;

/// <summary>
/// A static batching utility dedicated to dungeon.
/// </summary>
internal static class DungeonStaticBatchingUtility
{
    /// <summary>
    /// Both delegates share one signature, but FillBatchingSource takes only the first type and
    /// FillBatchingCandidate only the second, so a predicate must be wrapped in the matching type.
    /// </summary>
    private delegate bool IsABatchingSourceDelegate(GameObject gameObject);
    private delegate bool IsSuitableToBatchingDelegate(GameObject gameObject);

    public static void Combine(GameObject gameObject)
    {
        List<GameObject> batchingCandidate = new List<GameObject>();
        // ReturnTrue accepts the root at once, so FillBatchingSource adds only gameObject itself
        // and never descends, and the list holds exactly one entry.
        FillBatchingSource(batchingCandidate, gameObject, new IsABatchingSourceDelegate(ReturnTrue));
        Debug.Log( string.Format("Found {0} rooms." ,batchingCandidate.Count));

        List<MeshFilter> batchingReadyMeshCandidates = new List<MeshFilter>();
        for (int i = 0; i < batchingCandidate.Count; ++i)
        {
            // The candidate list is reused across sources, and clearing it after each strategy
            // call keeps one source's filters out of the next source's categories.
            FillBatchingCandidate(batchingReadyMeshCandidates, batchingCandidate[i], new IsSuitableToBatchingDelegate(IsSuitableToBatching));
            ApplyBatchingStrategy(batchingCandidate[i], batchingReadyMeshCandidates);
            batchingReadyMeshCandidates.Clear();
        }
    }

    /// <summary>
    /// Depth-first walk: a matching object is added and its subtree skipped, otherwise each child
    /// is visited, so sources nested under a match are never collected.
    /// </summary>
    private static void FillBatchingSource(List<GameObject> batchingCandidate, GameObject gameObject, IsABatchingSourceDelegate isABatchingSourceDelegate)
    {
        if (isABatchingSourceDelegate(gameObject))
        {
            batchingCandidate.Add(gameObject);
        }
        else
        {
            Transform[] children = gameObject.transform.GetChildren();
            for (int i = 0; i < children.Length; ++i)
            {
                FillBatchingSource(batchingCandidate, children[i].gameObject, isABatchingSourceDelegate);
            }
        }
    }

    /// <summary>
    /// A filter whose object has no MeshRenderer adds nothing. Each material slot joins the first
    /// existing category that accepts it, or starts a new one.
    /// </summary>
    private static void ApplyBatchingStrategy(GameObject rootObject, List<MeshFilter> batchingCandidate)
    {
        // First we sort the objects by sharedMaterial and some other attributes which should be the same for every elements in the batching category.
        List<BatchingObjectsList> batchingCategories = new List<BatchingObjectsList>();
        for (int i = 0; i < batchingCandidate.Count; ++i)
        {
            MeshFilter meshFilter = batchingCandidate[i];
            MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
            // This is read before the renderer check, so every filter passed in must have a
            // sharedMesh.
            int subMeshCount = meshFilter.sharedMesh.subMeshCount;
            if (meshRenderer != null)
            {
                for (int meshRendererMatIndex = 0; meshRendererMatIndex < meshRenderer.sharedMaterials.Length; ++meshRendererMatIndex)
                {
                    Material sharedMaterial = meshRenderer.sharedMaterials[meshRendererMatIndex];
                    bool foundSuitableBatchingList = false;
                    // A mesh with one sub-mesh maps every material slot to sub-mesh 0, and
                    // otherwise slot i maps to sub-mesh i. With materials [A, B, A] on a
                    // three-sub-mesh mesh, A lands in two categories (sub-mesh 0 and sub-mesh 2)
                    // because the index is part of the key.
                    int subMeshIndex = subMeshCount == 1 ? 0 : meshRendererMatIndex;
                    for (int iSuitableBatchingList = 0; iSuitableBatchingList < batchingCategories.Count; ++iSuitableBatchingList)
                    {
                        BatchingObjectsList suitableBatchingList = batchingCategories[iSuitableBatchingList];
                        if (suitableBatchingList.AddIFN(sharedMaterial, subMeshIndex, meshFilter, meshRenderer))
                        {
                            foundSuitableBatchingList = true;
                            break;
                        }
                    }
                    if (foundSuitableBatchingList == false)
                    {
                        // No category matched all five keys, so a new one seeded with this slot is
                        // added, and later slots with the same keys join it through AddIFN.
                        BatchingObjectsList newBatchingCategory = BatchingObjectsList.CreateBatchingObjectListFrom(sharedMaterial, subMeshIndex, meshFilter, meshRenderer);
                        batchingCategories.Add(newBatchingCategory);
                    }
                }
            }
        }

        Debug.Log(string.Format("Found {0} batch source", batchingCategories.Count));

        // Then for each category we combine all of them.
        Matrix4x4 rootObjectWorldToLocalMatrix = rootObject.transform.worldToLocalMatrix;
        // Combining starts only after grouping is finished, because it nulls sharedMesh on the
        // source filters, which the grouping loop above reads.
        for (int i = 0; i < batchingCategories.Count; ++i)
        {
            batchingCategories[i].CreateGameObjectWithCombinedMeshAndClearPreviousContent(rootObject, rootObjectWorldToLocalMatrix);
        }
    }

    /// <summary>
    /// Unlike FillBatchingSource, this tests the root and also descends into matching objects, so
    /// every matching MeshFilter is collected at any depth.
    /// </summary>
    private static void FillBatchingCandidate(List<MeshFilter> batchingCandidate, GameObject gameObject, IsSuitableToBatchingDelegate isSuitableToBatchingDelegate)
    {
        if (isSuitableToBatchingDelegate(gameObject))
        {
            MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                batchingCandidate.Add(meshFilter);
            }
        }

        Transform[] children = gameObject.transform.GetChildren();
        for (int i = 0; i < children.Length; ++i)
        {
            FillBatchingCandidate(batchingCandidate, children[i].gameObject, isSuitableToBatchingDelegate);
        }
    }

    private static bool ReturnTrue(GameObject gameObject)
    {
        return true;
    }

    private static bool IsARoom(GameObject gameObject)
    {
        return gameObject.GetComponent<Room>() != null;
    }

    /// <summary>
    /// Names must match exactly and case-sensitively: "Floor" qualifies, but "Floor (1)" or "floor"
    /// does not. The accepted set is the union of the lit and unlit sets below.
    /// </summary>
    private static bool IsSuitableToBatching(GameObject gameObject)
    {
        if ((gameObject.name == "Wall") ||
           (gameObject.name == "LeftWall") ||
           (gameObject.name == "RightWall") ||
           (gameObject.name == "Floor") ||
           (gameObject.name == "FloorTexture") ||
           (gameObject.name == "LightBlocker") ||
           (gameObject.name == "Hider") ||
           (gameObject.name == "Quad") ||
           (gameObject.name == "Roof"))
        {
            return true;
        }

        return false;
    }

    private static bool IsSuitableToBatchingUnlitObject(GameObject gameObject)
    {
        if ((gameObject.name == "LightBlocker") ||
           (gameObject.name == "Hider") ||
           (gameObject.name == "Quad") ||
           (gameObject.name == "Roof"))
        {
            return true;
        }

        return false;
    }

    private static bool IsSuitableToBatchingLitObject(GameObject gameObject)
    {
        if ((gameObject.name == "Wall") ||
           (gameObject.name == "LeftWall") ||
           (gameObject.name == "RightWall") ||
           (gameObject.name == "Floor") ||
           (gameObject.name == "FloorTexture"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// This is the key of one batching category: two material slots share a combined mesh only when
    /// all five fields are equal.
    /// </summary>
    private struct BatchingObjectInfo
    {
        public Material SharedMaterial;
        public int SubMeshIndex;
        public bool CastShadows;
        public bool ReceiveShadows;
        public int Layer;

        public BatchingObjectInfo(Material sharedMaterial, int subMeshIndex, bool castShadows, bool receiveShadows, int layer)
        {
            this.SharedMaterial = sharedMaterial;
            this.SubMeshIndex = subMeshIndex;
            this.CastShadows = castShadows;
            this.ReceiveShadows = receiveShadows;
            this.Layer = layer;
        }
    }

    /// <summary>
    /// A category holds its key plus the filters whose slots matched it. A filter can appear in
    /// several categories. It can appear twice in one category when a single-sub-mesh mesh lists
    /// the same material in two slots.
    /// </summary>
    private class BatchingObjectsList
    {
        public BatchingObjectInfo BatchingObjectInfo;

        public List<MeshFilter> MeshFilters;

        public BatchingObjectsList(BatchingObjectInfo batchingObjectInfo)
        {
            this.BatchingObjectInfo = batchingObjectInfo;
            this.MeshFilters = new List<MeshFilter>();
        }

        public static BatchingObjectsList CreateBatchingObjectListFrom(Material sharedMaterial, int subMeshIndex, MeshFilter meshFilter, MeshRenderer meshRenderer)
        {
            BatchingObjectsList newList = new BatchingObjectsList(
                new BatchingObjectInfo(sharedMaterial, subMeshIndex,
                    meshRenderer.IsCastingShadows(), meshRenderer.receiveShadows, meshRenderer.gameObject.layer));
            // The key was taken from this same renderer, and meshFilter and meshRenderer sit on
            // the same object, so the first add matches every field and the assert holds.
            bool added = newList.AddIFN(sharedMaterial, subMeshIndex, meshFilter, meshRenderer);
            Diagnostics.Assert(added);
            return newList;
        }

        /// <summary>
        /// The filter is added only on a full key match, with the material compared by identity.
        /// Any mismatch returns false and leaves the list unchanged, so the caller tries the next
        /// category.
        /// </summary>
        public bool AddIFN(Material sharedMaterial, int subMeshIndex, MeshFilter meshFilter, MeshRenderer meshRenderer)
        {
            if (sharedMaterial != BatchingObjectInfo.SharedMaterial
                || subMeshIndex != BatchingObjectInfo.SubMeshIndex
                || meshRenderer.IsCastingShadows() != BatchingObjectInfo.CastShadows
                || meshRenderer.receiveShadows != BatchingObjectInfo.ReceiveShadows
                || meshFilter.gameObject.layer != BatchingObjectInfo.Layer)
            {
                return false;
            }
            MeshFilters.Add(meshFilter);
            return true;
        }

        public GameObject CreateGameObjectWithCombinedMeshAndClearPreviousContent(GameObject rootObject, Matrix4x4 rootObjectWorldToLocalMatrix)
        {
            Mesh combinedMesh = new Mesh();

            CombineInstance[] combineInstances = new CombineInstance[MeshFilters.Count];
            for (int i = 0; i < MeshFilters.Count; ++i)
            {
                CombineInstance combineInstance = new CombineInstance();
                combineInstance.mesh = MeshFilters[i].sharedMesh;
                // This moves each source's vertices from its world space into the root's local
                // space. The new object sits at the root's origin with identity rotation and unit
                // scale, so the vertices keep their world positions.
                combineInstance.transform = rootObjectWorldToLocalMatrix * MeshFilters[i].transform.localToWorldMatrix;
                // Only this sub-mesh of each source is taken, so a multi-sub-mesh source
                // contributes just the part drawn with this category's material.
                combineInstance.subMeshIndex = this.BatchingObjectInfo.SubMeshIndex;

                combineInstances[i] = combineInstance;
            }
            // CombineMeshes merges all instances into a single sub-mesh by default, which matches
            // the single sharedMaterial set below.
            combinedMesh.CombineMeshes(combineInstances);

            // The name comes from the material alone, so two categories with the same material but
            // a different sub-mesh, shadow setting or layer get identical names.
            GameObject combineGo = new GameObject(string.Format("Combine{0}", BatchingObjectInfo.SharedMaterial.name));
            combineGo.transform.parent = rootObject.transform;
            combineGo.transform.localPosition = Vector3.zero;
            combineGo.transform.localRotation = Quaternion.identity;
            combineGo.transform.localScale = new Vector3(1, 1, 1);
            combineGo.layer = BatchingObjectInfo.Layer;
            MeshFilter newMeshFilter = combineGo.AddComponent<MeshFilter>();
            MeshRenderer newMeshRenderer = combineGo.AddComponent<MeshRenderer>();

            combinedMesh.RecalculateBounds();

            newMeshFilter.sharedMesh = combinedMesh;
            newMeshRenderer.sharedMaterial = BatchingObjectInfo.SharedMaterial;
            newMeshRenderer.SetShadowCasting(BatchingObjectInfo.CastShadows);
            newMeshRenderer.receiveShadows = BatchingObjectInfo.ReceiveShadows;

            // release older stuff
            for (int i = 0; i < MeshFilters.Count; ++i)
            {
                MeshFilter meshFilterToDelete = MeshFilters[i];

                //We don't destroy them because hull mesh are shared between renderer.
                meshFilterToDelete.sharedMesh = null;
            }

            combineGo.SetActive(true);

            return combineGo;
        }
    }
}
