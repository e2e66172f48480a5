/*
 * Picks texture variants through the required SpriteController. X and Y variant indices become its
 * tile column and row, either drawn at random using xVarCount and yVarCount or forced by the
 * caller, and every apply ends in SpriteController.SetSpriteTile. Awake makes sure a four-vertex
 * quad is present. Start then applies a random variant, the current tile, or nothing, with the
 * random flag taking precedence.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[RequireComponent(typeof(SpriteController))]
public class TextureVariance : MonoBehaviour
{
    [SerializeField]
    private bool applyRandomVarOnStart;

    [SerializeField]
    private bool applyVarOnStart;

    /// <summary>
    /// These counts are used as the upper bounds passed to RandomGenerator.RangeInt when an axis is
    /// randomized.
    /// </summary>
    [SerializeField]
    private int xVarCount = 1;

    [SerializeField]
    private int yVarCount = 1;

    public TextureVariance()
	{
    }

    public int XVarianceCount
    {
        get {
            return xVarCount;
        }
        set {
            xVarCount = value;
        }
    }

    public int YVarianceCount
    {
        get {
            return yVarCount;
        }
        set {
            yVarCount = value;
        }
    }

    /// <summary>
    /// Reads and writes the controller's tile row directly, without reapplying it; call
    /// ApplyVariance to update the UVs.
    /// </summary>
    public int YVarIndex
    {
        get {
            SpriteController component = base.GetComponent<SpriteController>();
            return component.TileY;
        }
        set {
            SpriteController component = base.GetComponent<SpriteController>();
            component.TileY = value;
        }
    }

    [ContextMenu("ApplyRandomVariance")]
    public void ApplyRandomVariance()
    {
        this.ApplyRandomVariance(true, true);
    }

    [ContextMenu("ApplyRandomXVariance")]
    public void ApplyRandomXVariance()
    {
        this.ApplyRandomVariance(true, false);
    }

    [ContextMenu("ApplyRandomYVariance")]
    public void ApplyRandomYVariance()
    {
        this.ApplyRandomVariance(false, true);
    }

    /// <summary>
    /// Each axis can be randomized on its own; an axis that is not randomized keeps its current
    /// tile index. The context-menu entries above call this with fixed flags.
    /// </summary>
    public void ApplyRandomVariance(bool randomizeX, bool randomizeY)
    {
        SpriteController component = base.GetComponent<SpriteController>();
        if (randomizeX)
        {
            component.TileX = RandomGenerator.RangeInt(0, this.xVarCount);
        }

        if (randomizeY)
        {
            component.TileY = RandomGenerator.RangeInt(0, this.yVarCount);
        }

        this.ApplyVariance();
    }

    /// <summary>
    /// The forced indices are not checked against xVarCount or yVarCount.
    /// </summary>
    public void ApplyVariance(int forcedXVarIndex, int forcedYVarIndex)
    {
        SpriteController component = base.GetComponent<SpriteController>();
        component.TileX = forcedXVarIndex;
        component.TileY = forcedYVarIndex;
        this.ApplyVariance();
    }

    public void ApplyVariance()
    {
        SpriteController component = base.GetComponent<SpriteController>();
        component.SetSpriteTile();
    }

    /// <summary>
    /// When the mesh is replaced by the quad, the current tile is applied again straight away so
    /// its UVs are written onto the new mesh.
    /// </summary>
    void AssertQuadMesh()
    {
        MeshFilter component = base.GetComponent<MeshFilter>();
        if (component.mesh.vertexCount != 4)
        {
            component.mesh = (Mesh)Resources.Load("Models/Quad", typeof(Mesh));
            this.ApplyVariance();
        }
    }

	void Awake()
	{
        this.AssertQuadMesh();
    }

    /// <summary>
    /// Start runs after every Awake, so the SpriteController's own Awake has already applied its
    /// tile when setOnAwake is set.
    /// </summary>
    void Start()
    {
        if (this.applyRandomVarOnStart)
        {
            this.ApplyRandomVariance();
        }
        else if (this.applyVarOnStart)
        {
            this.ApplyVariance();
        }
    }
}
