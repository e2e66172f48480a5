/*
 * Makes the renderer's shared material show one tile of a sprite-sheet texture: ApplyConfig sets
 * the _MainTex scale to one tile's share of the texture and the offset to the chosen tile.
 * ExecuteInEditMode lets it run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MaterialConfigHelper : MonoBehaviour
{
    private string[] textureNames;

    [SerializeField]
    private int tileWidth, tileHeight;

    [SerializeField]
    private int tileX, tileY; // starts from 0 !

    [SerializeField]
    private int xOffset, yOffset;

    [SerializeField]
    private bool autoApply;

    public void ApplyConfig()
    {
        string textureName = "_MainTex";

        Material material = this.GetComponent<Renderer>().sharedMaterial;
        Texture tex = material.GetTexture(textureName);

        int nbTileWidth = tex.width / this.tileWidth;
        int nbTileHeight = tex.height / this.tileHeight;

        // Wraps the tile index into range: with 4 tiles across, -1 becomes 3 and 5 becomes 1. A
        // zero tile size or tile count throws on integer division.
        this.tileX = (this.tileX + nbTileWidth) % nbTileWidth;
        this.tileY = (this.tileY + nbTileHeight) % nbTileHeight;

        material.SetTextureScale(textureName, new Vector2((float)this.tileWidth / tex.width, (float)this.tileHeight / tex.height));
        material.SetTextureOffset(textureName, new Vector2(this.xOffset + (float)this.tileX * this.tileWidth / tex.width, this.yOffset + (float)this.tileY * this.tileHeight / tex.height));
    }
}
