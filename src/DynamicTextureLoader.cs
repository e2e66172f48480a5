/*
 * Loads a texture into the sibling image by path, either when Load is called or, if
 * autoLoadOnVisible is set, the first time the sibling AgeTransform is globally visible. A texture
 * that cannot be found is replaced with a transparent one.
 */
using UnityEngine;

public class DynamicTextureLoader : MonoBehaviour
{
    public DynamicTextureLoader()
    {
    }

    private void Awake()
    {
        this.ageTfm = base.GetComponent<AgeTransform>();
        this.img = base.GetComponent<AgePrimitiveImage>();
    }

    /// <summary>
    /// A repeat call only logs a warning unless forceReload is set. A null or empty path falls back
    /// to the serialized texturePath. isLoaded is set even when the transparent fallback is used,
    /// so Update does not keep retrying a missing texture.
    /// </summary>
    public void Load(string texturePath = null, bool forceReload = false)
    {
        if (this.isLoaded && !forceReload)
        {
            Cyrotor.Diagnostics.LogWarning("{0} > DynamicTextureAutoLoader.AutoLoad: already loaded!", new object[]
            {
                this.GetScenePath()
            });
            return;
        }
        if (string.IsNullOrEmpty(texturePath))
        {
            texturePath = this.texturePath;
        }
        this.img.Image = AgeManager.Instance.FindDynamicTexture(texturePath, false);
        if (this.img.Image == null)
        {
            this.img.Image = GuiManager.GetTransparentTexture();
        }
        this.isLoaded = true;
    }

    /// <summary>
    /// Checks once per frame until a load has happened, then returns early on every later frame.
    /// </summary>
    private void Update()
    {
        if (!this.autoLoadOnVisible)
        {
            return;
        }
        if (this.isLoaded)
        {
            return;
        }
        if (this.ageTfm.IsGloballyVisible())
        {
            this.Load(null, false);
            this.ageTfm.Visible = false;
            this.ageTfm.Visible = true;
        }
    }

    [SerializeField]
    private string texturePath;

    [SerializeField]
    private bool autoLoadOnVisible;

    private AgeTransform ageTfm;

    private AgePrimitiveImage img;

    private bool isLoaded;
}
