/*
 * Shows one tile of a grid-shaped texture on a quad by rewriting the mesh UVs from tile indices
 * and the tile size in pixels, and mirrors the sprite horizontally through the sign of the local X
 * scale. Tile indices set through the properties have no visible effect until SetSpriteTile runs;
 * Awake runs it when setOnAwake is set.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class SpriteController : MonoBehaviour
{
    [SerializeField]
    private int tileX;

    [SerializeField]
    private int tileY;

    [SerializeField]
    private bool flipX;

    [SerializeField]
    private bool updateScaleToTile;

    /// <summary>
    /// The tile size is in texture pixels; when updateScaleToTile is set, SetTileSize also uses it
    /// as the local scale.
    /// </summary>
    [SerializeField]
    private int tileWidth = 32;

    [SerializeField]
    private int tileHeight = 32;

    [SerializeField]
    private bool setOnAwake = true;

    public SpriteController()
	{
	}

    public int TileX
    {
        get {
            return tileX;
        }
        set {
            tileX = value;
        }
    }

    public int TileY
    {
        get {
            return tileY;
        }
        set {
            tileY = value;
        }
    }

    /// <summary>
    /// Only the scale is updated here, and only when updateScaleToTile is set; the UVs still use
    /// the old size until SetSpriteTile is called.
    /// </summary>
    public void SetTileSize(int width, int height)
    {
        tileWidth = width;
        tileHeight = height;
        if (this.updateScaleToTile)
        {
            base.transform.localScale = new Vector3((float)this.tileWidth, (float)this.tileHeight, 1f);
            return;
        }
    }

    [ContextMenu("SetSpriteTile")]
    public void SetSpriteTile()
    {
        if (base.GetComponent<Renderer>().sharedMaterial == null)
        {
            Cyrotor.Diagnostics.LogError("No material assigned to the sprite container!", new object[0]);
            return;
        }
        
        if (base.GetComponent<Renderer>().sharedMaterial.mainTexture == null)
        {
            Cyrotor.Diagnostics.LogError(string.Concat(new string[] { "Invalid texture for ", base.GetComponent<Renderer>().sharedMaterial.name, " material on ", base.gameObject.name, " game object" }), new object[0]);
            return;
        }
        
        float tileUSize = (float)this.tileWidth * 1f / (float)base.GetComponent<Renderer>().sharedMaterial.mainTexture.width;
        float tileVSize = (float)this.tileHeight * 1f / (float)base.GetComponent<Renderer>().sharedMaterial.mainTexture.height;
        float tileU = (float)this.tileX * tileUSize;
        float tileV = (float)this.tileY * tileVSize;
        MeshFilter meshFilter = base.GetComponent<MeshFilter>();
        // Reading mesh gives this renderer its own mesh instance, so the UV change does not touch
        // other objects. A mesh whose vertex count is not four is replaced with the quad from
        // Resources, because exactly four UVs are written.
        if (meshFilter.mesh.vertexCount != 4)
        {
            meshFilter.mesh = (Mesh)Resources.Load("Models/Quad", typeof(Mesh));
        }
        
        // The corners are written in the order (u,v), (u+w,v), (u,v+h), (u+w,v+h).
        meshFilter.mesh.uv = new Vector2[] { new Vector2(tileU, tileV), new Vector2(tileU + tileUSize, tileV), new Vector2(tileU, tileV + tileVSize), new Vector2(tileU + tileUSize, tileV + tileVSize) };
        if (this.flipX)
        {
            // Flipping adds (-|x| - x) to a positive x, giving -|x|: 2 becomes 2 + (-2 - 2) = -2.
            // Unflipping adds (|x| - x) to a negative x: -2 becomes 2. A scale whose sign already
            // matches flipX is left alone.
            if (base.transform.localScale.x > 0f)
            {
                Transform flippedTransform = base.transform;
                flippedTransform.localScale = flippedTransform.localScale + ((-Mathf.Abs(base.transform.localScale.x) - base.transform.localScale.x) * Vector3.right);
            }
        }
        else if (!this.flipX && base.transform.localScale.x < 0f)
        {
            Transform unflippedTransform = base.transform;
            unflippedTransform.localScale = unflippedTransform.localScale + ((Mathf.Abs(base.transform.localScale.x) - base.transform.localScale.x) * Vector3.right);
        }
 
    }

    public void SetSpriteTile(int tileX, int tileY, bool flipX)
    {
        this.tileX = tileX;
        this.tileY = tileY;
        this.flipX = flipX;
        this.SetSpriteTile();
    }

    void Awake()
    {
        if (this.setOnAwake)
        {
            this.SetSpriteTile();
        }
    }

}
