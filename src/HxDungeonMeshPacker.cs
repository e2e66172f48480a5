/*
 * Merges the static meshes under this object into one combined mesh per material, and tags every
 * vertex with the index of the room it came from. Harvest walks the transform tree and numbers
 * each Room or DoorStep it finds. It adds an HxRoomToDungeonMeshPacker to each of them and sorts
 * every MeshRenderer whose shader appears in impactedShaders into a OneMaterialMesh. MeshGroup
 * then bakes each group into a new child object and disables the source renderers. Rooms later
 * report being enabled or disabled, which writes to a room-activation lookup texture that the
 * packer refreshes every frame. DoItNow needs Awake to have created that texture first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class HxDungeonMeshPacker : MonoBehaviour
{
    /// <summary>
    /// Parallel to convertedShaders: a renderer whose shader equals impactedShaders[i] is packed
    /// and drawn with convertedShaders[i]; Harvest asserts both arrays have the same length.
    /// </summary>
    public Shader[]     impactedShaders;
    public Shader[]     convertedShaders;
    /// <summary>
    /// One material group: the renderers sharing a material, with their room indices, which
    /// MeshGroup merges into a single mesh under whereToAdd.
    /// </summary>
    public class OneMaterialMesh
    {
        /// <summary>
        /// Works on a new copy of the source material, so swapping in the converted shader leaves
        /// the scene's shared material untouched.
        /// </summary>
        public OneMaterialMesh(Material unityMaterial, Shader convertedShader, Transform  whereToAdd)
        {
            this.unityMaterial = new Material(unityMaterial);
            this.unityMaterial.shader = convertedShader;
            roomIndexAndMeshRenderers = new List<KeyValuePair<int, MeshRenderer>>();
            this.whereToAdd = whereToAdd;
        }

        public Material UnityMaterial { get { return unityMaterial; }}

        /// <summary>
        /// Only records the pair; nothing is merged until MeshGroup runs, so each renderer must be
        /// added before that call.
        /// </summary>
        public void AddMeshRenderer(int roomIndex, MeshRenderer meshRenderer)
        {
            roomIndexAndMeshRenderers.Add(new KeyValuePair<int, MeshRenderer>(roomIndex, meshRenderer) );
        }

        /// <summary>
        /// Two passes over the same renderer list: the first sizes the arrays and decides which
        /// vertex channels exist, and the second fills them at a running offset. Both passes skip
        /// the same renderers, so the counted total matches what is written.
        /// </summary>
        public void MeshGroup()
        {
            // SEE: http://answers.unity3d.com/questions/514451/creating-combining-meshes-at-runtime.html
            #region Step 0: ?????????
            int numberOfVertices = 0;
            bool haveNormals = false;
            bool haveTangents = false;
            bool haveUv0 = false;
            bool haveUv1 = false;
            bool haveColors = false;
            for (int i = 0; i < roomIndexAndMeshRenderers.Count; i++)
            {
                #region Step 0.1
                MeshFilter meshFilter = roomIndexAndMeshRenderers[i].Value.GetComponent<MeshFilter>();
                if(meshFilter == null)
                    continue;
                if(meshFilter.sharedMesh == null)
                    continue;
                Mesh mesh = meshFilter.sharedMesh;
                // Unreadable meshes are skipped here and in the second pass, so their renderers
                // stay enabled and never reach the combined mesh.
                Diagnostics.Assert(mesh.isReadable);
                if (mesh.isReadable == false)
                    continue;
                Diagnostics.Assert(mesh.subMeshCount == 1);

                // A channel is created if any single mesh has it; meshes without it are padded
                // with defaults in the second pass.
                haveNormals = haveNormals || (mesh.normals != null && mesh.normals.Length > 0);
                haveTangents = haveTangents || (mesh.tangents != null && mesh.tangents.Length > 0);
                haveUv0 = haveUv0 || (mesh.uv != null && mesh.uv.Length > 0);
                haveUv1 = haveUv1 || (mesh.uv2 != null && mesh.uv2.Length > 0);
                haveColors = haveColors || (mesh.colors32 != null && mesh.colors32.Length > 0);
                Diagnostics.Assert(mesh.boneWeights == null || mesh.boneWeights.Length == 0);

                numberOfVertices += mesh.vertexCount;
                #endregion
            }
            // Colors are allocated whatever the sources hold, because they carry the room index of
            // each vertex rather than source colors.
            Vector3[] vertices          = new Vector3[numberOfVertices];
            Vector3[] normals           = null;
            Vector4[] tangents          = null;
            Vector2[] uv0               = null;
            Vector2[] uv1               = null;
            Color32[] colors            = new Color32[numberOfVertices];
            if(haveNormals)
                normals = new Vector3[numberOfVertices];
            if (haveTangents)
                tangents = new Vector4[numberOfVertices];
            if (haveUv0)
                uv0 = new Vector2[numberOfVertices];
            if (haveUv1)
                uv1 = new Vector2[numberOfVertices];
            List<int> indices = new List<int>();
            #endregion

            #region Step 1: Compute vertices
            // Vertices are stored relative to the packer root, which matches the identity local
            // transform given to the combined object later.
            Matrix4x4 worldToLocalMatrix = whereToAdd.transform.worldToLocalMatrix;

            // The first packed mesh fixes the topology of the whole merged mesh; later meshes are
            // only asserted to match, because SetIndices takes a single topology.
            MeshTopology meshTopology = 0;
            bool meshTopologyAssigned = false;

            int vertexIndex = 0;
            #region For each MeshRenderer
            for (int i = 0; i < roomIndexAndMeshRenderers.Count; i++)
            {
                #region Step 1.1
                int roomIndex = roomIndexAndMeshRenderers[i].Key;
                MeshRenderer meshRenderer = roomIndexAndMeshRenderers[i].Value;

                MeshFilter meshFilter = meshRenderer.GetComponent<MeshFilter>();
                if(meshFilter == null)
                    continue;
                if(meshFilter.sharedMesh == null)
                    continue;
                Mesh mesh = meshFilter.sharedMesh;

                #region Check topology
                Diagnostics.Assert(mesh.isReadable);
                Diagnostics.Assert(mesh.subMeshCount == 1);

                if (meshTopologyAssigned == false)
                {
                    meshTopology = mesh.GetTopology(0);
                    meshTopologyAssigned = true;
                }
                else
                {
                    Diagnostics.Assert(meshTopology == mesh.GetTopology(0));
                }
                #endregion


                // The topology is read before this check, so an unreadable mesh can still set it.
                if (mesh.isReadable == false)
                    continue;
                Vector3[] verticesToCopy= mesh.vertices;
                Vector3[] normalsToCopy = mesh.normals;
                Vector4[] tangentsToCopy= mesh.tangents;
                Vector2[] uv0ToCopy     = mesh.uv;
                Vector2[] uv1ToCopy     = mesh.uv2;
                int numberOfVerticesToCopy = mesh.vertexCount;

                // Maps the child's local space into packer-local space: child local to world, then
                // world to packer local.
                Matrix4x4 localToWorldMatrix = worldToLocalMatrix * meshFilter.transform.localToWorldMatrix;
                #endregion

                #region Step 1.3
                // Normalized images of the three local axes give the rotation part of the
                // transform with scale removed; normals and tangents are rotated through this
                // basis below.
                Vector3 right   = localToWorldMatrix.MultiplyVector(new Vector3(1.0f, 0.0f, 0.0f)).normalized;
                Vector3 up      = localToWorldMatrix.MultiplyVector(new Vector3(0.0f, 1.0f, 0.0f)).normalized;
                Vector3 forward = localToWorldMatrix.MultiplyVector(new Vector3(0.0f, 0.0f, 1.0f)).normalized;
                Vector3 upCross = Vector3.Cross(right, up);
                // The triple product of the transformed axes is negative when the transform
                // mirrors, for example under a scale of (-1, 1, 1); this sign drives the tangent
                // flip and the winding swap.
                float   det     = Vector3.Dot(upCross, forward);
                bool    invert  = det < 0;
                if (invert == true)
                    invert = true; // Only to add a breakpoint circumstancial, neglectable, if needed
                #endregion

                #region Step 1.2 Vertices
                // Room index split across two bytes, red = index % 256 and green = index / 256;
                // room 300 gives red 44 and green 1.
                Color32 colorId = new Color32(
                    (byte)(roomIndex % 256),
                    (byte)(roomIndex / 256),
                    0,
                    0
                   );
                for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                {
                    vertices[vertexIndex + indexToCopy] = localToWorldMatrix.MultiplyPoint(verticesToCopy[indexToCopy]);
                    colors[vertexIndex + indexToCopy] = colorId;
                }
                #endregion

                #region Step 1.4 Normals
                if (haveNormals)
                {
                    // Normals are rotated by the axis basis and renormalized; a mesh without
                    // normals gets the transformed up axis on every vertex.
                    if (normalsToCopy != null && normalsToCopy.Length > 0)
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            Vector3 sourceNormal = normalsToCopy[indexToCopy];
                            Vector3 sourceNormalTransformed = new Vector3(
                                sourceNormal.x*right.x    + sourceNormal.y*up.x    + sourceNormal.z*forward.x,
                                sourceNormal.x*right.y    + sourceNormal.y*up.y    + sourceNormal.z*forward.y,
                                sourceNormal.x*right.z    + sourceNormal.y*up.z    + sourceNormal.z*forward.z
                               ).normalized;
                            normals[vertexIndex + indexToCopy] = sourceNormalTransformed;
                        }
                    }
                    else
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            normals[vertexIndex + indexToCopy] = up;
                        }
                    }
                    Diagnostics.Assert(normals.Length == vertices.Length);
                }
                #endregion

                #region Step 1.5 Tangents
                if (haveTangents)
                {
                    // Under a mirroring transform the tangent direction is negated, and w is
                    // copied unchanged from the source.
                    float invertCoef = invert ? -1.0f : 1.0f;
                    if (tangentsToCopy != null && tangentsToCopy.Length > 0)
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            Vector4 sourceTangent = tangentsToCopy[indexToCopy];
                            Vector3 sourceTangentTransformed = new Vector3(
                                sourceTangent.x*right.x     + sourceTangent.y*up.x      + sourceTangent.z*forward.x,
                                sourceTangent.x*right.y     + sourceTangent.y*up.y      + sourceTangent.z*forward.y,
                                sourceTangent.x*right.z     + sourceTangent.y*up.z      + sourceTangent.z*forward.z
                               ).normalized;
                            tangents[vertexIndex + indexToCopy] = new Vector4(
                                sourceTangentTransformed.x * invertCoef,
                                sourceTangentTransformed.y * invertCoef,
                                sourceTangentTransformed.z * invertCoef,
                                sourceTangent.w
                                );
                        }
                    }
                    else
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            // Fallback tangent for meshes without tangents: the transformed
                            // forward axis with w = 1.
                            tangents[vertexIndex + indexToCopy] = new Vector4(forward.x, forward.y, forward.z, 1.0f);
                        }
                    }
                    Diagnostics.Assert(tangents.Length == vertices.Length);
                }
                #endregion

                #region Step 1.6 Uv0
                if (haveUv0)
                {
                    if (uv0ToCopy != null && uv0ToCopy.Length > 0)
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            uv0[vertexIndex + indexToCopy] = uv0ToCopy[indexToCopy];
                        }
                    }
                    else
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            // Meshes lacking a UV channel that another mesh has get zero
                            // coordinates, so every array keeps one entry per merged vertex.
                            uv0[vertexIndex + indexToCopy] = Vector2.zero;
                        }
                    }
                    Diagnostics.Assert(uv0.Length == vertices.Length);
                }
                #endregion

                #region Step 1.7 Uv1
                if (haveUv1)
                {
                    if (uv1ToCopy != null && uv1ToCopy.Length > 0)
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            uv1[vertexIndex + indexToCopy] = uv1ToCopy[indexToCopy];
                        }
                    }
                    else
                    {
                        for (int indexToCopy = 0; indexToCopy < numberOfVerticesToCopy; indexToCopy++)
                        {
                            uv1[vertexIndex + indexToCopy] = Vector2.zero;
                        }
                    }
                    Diagnostics.Assert(uv1.Length == vertices.Length);
                }
                #endregion

                #region Step 1.8
                // Source indices are local to their mesh, so vertexIndex (the count of vertices
                // already written) is added to each of them.
                int[] indicesToCopy = mesh.GetIndices(0);
                // A mirrored transform would turn triangles inside out, so each triangle is
                // written as (0, 2, 1) to restore its facing; other topologies are copied in
                // order.
                if (meshTopology == MeshTopology.Triangles && det < 0.0f)
                {
                    int numberOfTriangle = indicesToCopy.Length / 3;
                    for (int triangleIteration = 0; triangleIteration < numberOfTriangle; triangleIteration++)
                    {
                        int triangleI0 = indicesToCopy[triangleIteration*3 + 0];
                        int triangleI1 = indicesToCopy[triangleIteration*3 + 1];
                        int triangleI2 = indicesToCopy[triangleIteration*3 + 2];
                        indices.Add(triangleI0 + vertexIndex);
                        indices.Add(triangleI2 + vertexIndex);
                        indices.Add(triangleI1 + vertexIndex);
                    }
                }
                else
                {
                    for (int indexToCopy = 0; indexToCopy < indicesToCopy.Length; indexToCopy++)
                    {
                        indices.Add(indicesToCopy[indexToCopy] + vertexIndex);
                    }
                }
                #endregion

                // Advances the write offset; a skipped renderer adds nothing, matching the first
                // pass total.
                vertexIndex += numberOfVerticesToCopy;
                // The source renderer is hidden only once its geometry is in the merged mesh.
                meshRenderer.enabled = false;
            }
            #endregion
            #endregion

            #region Step 2: Create mesh
            Mesh mesh2                  = new Mesh();
            mesh2.name                  = string.Format("MESH-{0}", unityMaterial.name);
            // 16-bit indices cannot address more than 65536 vertices, so larger merges switch to
            // 32-bit indices.
            if (numberOfVertices > 65535)
                mesh2.indexFormat       = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh2.vertices              = vertices;
            mesh2.colors32              = colors;
            if(haveNormals)
                mesh2.normals           = normals;
            if(haveTangents)
                mesh2.tangents          = tangents;
            if(haveUv0)
                mesh2.uv                = uv0;
            if(haveUv1)
                mesh2.uv2               = uv1;
            // Indices are set after the vertex channels, since they refer to vertices the mesh
            // must already hold.
            mesh2.SetIndices(indices.ToArray(), meshTopology, 0);
            mesh2.RecalculateBounds();

            // The combined object sits at identity under whereToAdd, so its vertices, already in
            // that space, render where the sources were.
            addedGameObject             = new GameObject(string.Format("GO-{0}", unityMaterial.name));
            addedGameObject.transform.parent = whereToAdd;
            addedGameObject.transform.localPosition = Vector3.zero;
            addedGameObject.transform.localRotation = Quaternion.identity;
            addedGameObject.transform.localScale    = Vector3.one;
            addedMeshFilter             = addedGameObject.AddComponent<MeshFilter>();
            addedMeshRenderer           = addedGameObject.AddComponent<MeshRenderer>();
            addedMeshRenderer.material  = unityMaterial;
            addedMeshFilter.mesh        = mesh2;
            #endregion
        }

        /// <summary>
        /// Set by MeshGroup; remain null until it runs, which Hide and Show check before touching
        /// the renderer.
        /// </summary>
        GameObject                          addedGameObject;
        MeshFilter                          addedMeshFilter;
        MeshRenderer                        addedMeshRenderer;
        Material                            unityMaterial;
        Transform                           whereToAdd;

        /// <summary>
        /// Pairs of room index and source renderer, in harvest order; MeshGroup packs them in this
        /// order.
        /// </summary>
        public List<KeyValuePair<int, MeshRenderer>> roomIndexAndMeshRenderers;

        /// <summary>
        /// Drops the renderer list and the combined object reference, and immediately destroys the
        /// material copy made by the constructor.
        /// </summary>
        public void Unload()
        {
            #region Clear list of Mesh Renderers
            for (int i = 0; i < roomIndexAndMeshRenderers.Count; i++)
            {
                roomIndexAndMeshRenderers[i] = new KeyValuePair<int, MeshRenderer>(0, null);
            }
            roomIndexAndMeshRenderers = null;
            #endregion

            #region Clear combined gameobjects. Ok also for the mesh renderer.
            addedGameObject = null;
            #endregion

            #region Destroy material
            if (UnityMaterial != null)
            {
                UnityEngine.Object.DestroyImmediate(UnityMaterial, true);
                unityMaterial = null;
            }
            #endregion
        }

        /// <summary>
        /// Toggles only the combined renderer; the source renderers stay as MeshGroup left them.
        /// </summary>
        public void Hide()
        {
            if (addedMeshRenderer != null)
            {
                addedMeshRenderer.enabled = false;
            }
        }

        public void Show()
        {
            if (addedMeshRenderer != null)
            {
                addedMeshRenderer.enabled = true;
            }
        }
    }
    /// <summary>
    /// Built anew by each Harvest and emptied by OnDisable.
    /// </summary>
    List<OneMaterialMesh>               oneMaterialMeshes;
    /// <summary>
    /// Last room number handed out during the current harvest; zero means no room, so meshes above
    /// every room get index 0.
    /// </summary>
    int                                 currentRoomIndex;

    /// <summary>
    /// Copies only the shader lists; no harvested state is shared with the other packer.
    /// </summary>
    public void LoadFrom(HxDungeonMeshPacker other)
    {
        this.impactedShaders = other.impactedShaders;
        this.convertedShaders = other.convertedShaders;
    }

    /// <summary>
    /// Harvest must run before MeshGroup, because MeshGroup iterates the groups that Harvest
    /// builds.
    /// </summary>
    public void DoItNow()
    {
        Diagnostics.Assert(roomActivationLookupTextureHandler != null);
        Diagnostics.Assert(this.impactedShaders != null);
        Diagnostics.Assert(this.convertedShaders != null);
        Harvest();
        MeshGroup();
    }

    /// <summary>
    /// When packing is turned off in the graphics preferences, the component removes itself and the
    /// lookup texture is never created.
    /// </summary>
    protected void Awake()
    {
        // SEE: HxPreferences
        if (GameManager.Preferences.GameGraphicSettings.HxDungeonMeshPackingDeactivated)
        {
            UnityEngine.Object.DestroyImmediate(this);
            return;
        }

        // The lookup texture that OnRoomEnabled and OnRoomDisabled write into, one entry per room
        // index.
        roomActivationLookupTextureHandler = new LookupTextureHandler("RoomActivation", "_RoomActivation", 16, 16, TextureWrapMode.Clamp);
    }

    /// <summary>
    /// Unloads every group and drops the room component list; the lookup texture survives until
    /// OnDestroy.
    /// </summary>
    protected void OnDisable()
    {
        #region Clear hx components on rooms
        if (hxRoomToDungeonMeshPackers != null)
        {
            for (int i = 0; i < hxRoomToDungeonMeshPackers.Count; i++)
            {
                hxRoomToDungeonMeshPackers[i] = null;
            }
            hxRoomToDungeonMeshPackers = null;
        }
        #endregion

        #region Clear one material meshes
        if (oneMaterialMeshes != null)
        {
            for (int i = 0; i < oneMaterialMeshes.Count; i++)
            {
                oneMaterialMeshes[i].Unload();
            }
            oneMaterialMeshes = null;
        }
        #endregion
    }

    protected void OnDestroy()
    {
        #region Unload the lookup texture handler
        if (roomActivationLookupTextureHandler != null)
        {
            roomActivationLookupTextureHandler.Unload();
            roomActivationLookupTextureHandler = null;
        }
        #endregion
    }

    /// <summary>
    /// Refreshes the room-activation texture every frame, so the writes from OnRoomEnabled and
    /// OnRoomDisabled take effect.
    /// </summary>
    protected void Update()
    {
        #region Update the lookup texture handler
        if (roomActivationLookupTextureHandler != null)
        {
            roomActivationLookupTextureHandler.Update(null, false);
        }
        #endregion
    }

    #region Lookup Texture Activation
    LookupTextureHandler                roomActivationLookupTextureHandler;

    /// <summary>
    /// Writes the room's entry as opaque white and marks the texture dirty; OnRoomDisabled writes
    /// zero to the same slot.
    /// </summary>
    public void OnRoomEnabled(int roomIndex)
    {
        roomActivationLookupTextureHandler.ColorBuffer[roomIndex] = new Color32(255, 255, 255, 255);
        roomActivationLookupTextureHandler.MarkAsDirty();
    }

    public void OnRoomDisabled(int roomIndex)
    {
        roomActivationLookupTextureHandler.ColorBuffer[roomIndex] = new Color32(00, 00, 00, 00);
        roomActivationLookupTextureHandler.MarkAsDirty();
    }
    #endregion

    #region Harvest
    /// <summary>
    /// Resets all harvest state and starts the walk at this transform with room index 0.
    /// </summary>
    void Harvest()
    {
        Diagnostics.Assert(this.convertedShaders != null);
        Diagnostics.Assert(this.impactedShaders != null);
        Diagnostics.Assert(this.convertedShaders.Length == this.impactedShaders.Length);

        oneMaterialMeshes = new List<OneMaterialMesh>();
        hxRoomToDungeonMeshPackers = new List<HxRoomToDungeonMeshPacker>();
        currentRoomIndex = 0;
        HarvestRecursively(this.transform, currentRoomIndex);
    }

    #region For each transform - Harvest Recursively
    /// <summary>
    /// The roomIndex parameter passes down the tree, so a mesh inherits the number of its nearest
    /// ancestor Room or DoorStep, or 0 if there is none.
    /// </summary>
    protected void HarvestRecursively(Transform currentTransform, int roomIndex)
    {
        #region Look for the Room component
        Room room = currentTransform.GetComponent<Room>();
        bool foundARoomComponent = false;
        if (room != null)
        {
            currentRoomIndex++;
            roomIndex = currentRoomIndex;
            foundARoomComponent = true;
        }
        #endregion

        // A transform holding both a Room and a DoorStep advances the counter twice and keeps the
        // second number.
        DoorStep doorStep = currentTransform.GetComponent<DoorStep>();
        if (doorStep != null)
        {
            currentRoomIndex++;
            roomIndex = currentRoomIndex;
            foundARoomComponent = true;
        }

        #region Instantiate new component to capture state
        // The added component reports this room's enabled state to the packer from now on.
        if (foundARoomComponent == true)
        {
            HxRoomToDungeonMeshPacker hxRoomToDungeonMeshPacker = currentTransform.gameObject.AddComponent<HxRoomToDungeonMeshPacker>();
            hxRoomToDungeonMeshPacker.Init(roomIndex, this);
            hxRoomToDungeonMeshPackers.Add(hxRoomToDungeonMeshPacker);
        }
        #endregion

        #region Index MeshRenderers using shared material
        MeshRenderer meshRenderer = currentTransform.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            Material currentMaterial = meshRenderer.sharedMaterial;
            if (currentMaterial != null)
            {
                Shader currentShader = currentMaterial.shader;
                Shader convertedShader = null;
                // Scans the whole array without stopping early, so if a shader appears twice the
                // last match wins.
                for (int i = 0; i < impactedShaders.Length; i++)
                {
                    if (impactedShaders[i] == currentShader)
                    {
                        convertedShader = convertedShaders[i];
                    }
                }
                if (convertedShader != null)
                {
                    // Renderers with the same material, or a material of the same name, go into
                    // one group whatever room they belong to.
                    OneMaterialMesh oneMaterialMeshResult = GetOrCreateOneMaterialMesh(currentMaterial, convertedShader);
                    oneMaterialMeshResult.AddMeshRenderer(roomIndex, meshRenderer);
                }
            }
        }
        #endregion

        #region Recursivity
        // Children are visited in order, so room numbers follow a depth-first order of the
        // hierarchy.
        int childCount = currentTransform.childCount;
        for (int childIndex = 0; childIndex < childCount; childIndex++)
        {
            HarvestRecursively(currentTransform.GetChild(childIndex), roomIndex);
        }
        #endregion
    }
    #endregion
    #endregion

    #region MeshGroup
    protected void MeshGroup()
    {
        for (int i = 0; i < oneMaterialMeshes.Count; i++)
        {
            oneMaterialMeshes[i].MeshGroup();
        }
    }
    #endregion

    #region Update Existing Materials with converted ones
    /// <summary>
    /// Finds the group for a material, matched by reference or by name, or creates one under this
    /// transform. A match is asserted to use the same converted shader.
    /// </summary>
    private OneMaterialMesh GetOrCreateOneMaterialMesh(Material material, Shader convertedShader)
    {
        for (int i = 0; i < oneMaterialMeshes.Count; i++)
        {
            if (oneMaterialMeshes[i].UnityMaterial == material || oneMaterialMeshes[i].UnityMaterial.name == material.name)
            {
                Diagnostics.Assert(oneMaterialMeshes[i].UnityMaterial.shader == convertedShader);
                return oneMaterialMeshes[i];
            }
        }
        OneMaterialMesh newOne = new OneMaterialMesh(material, convertedShader, this.transform);
        oneMaterialMeshes.Add(newOne);
        return newOne;
    }
    #endregion

    #region HxRoomToDungeonMeshPacker components
    /// <summary>
    /// Room components added during Harvest; OnDisable clears only this list, and the components
    /// stay on their objects.
    /// </summary>
    List<HxRoomToDungeonMeshPacker>     hxRoomToDungeonMeshPackers;
    #endregion


}
