using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class LookupTextureHandler {
    private readonly string name;
    private readonly string textureName;
    private readonly TextureWrapMode wrapMode;
    private Texture2D texture;
    private bool dirty;

    // Optional render pass: the lookup texture drawn through materials into a render texture
    private string renderTextureName;
    private RenderTexture renderTexture;
    private RenderTexture intermediateRenderTexture;
    private List<Material> renderMaterials;
    private FilterMode renderFilterMode;
    private bool useIntermediateRenderTexture;

    public LookupTextureHandler(string name, string textureName, int width, int height, TextureWrapMode wrapMode) {
        this.name = name;
        this.textureName = textureName;
        this.wrapMode = wrapMode;
        this.Resize(width, height);
    }

    public Color32[] ColorBuffer { get; private set; }

    public void Fill(Color32 color) {
        for (int i = 0; i < this.ColorBuffer.Length; i++) {
            this.ColorBuffer[i] = color;
        }
        this.MarkAsDirty();
    }

    public void MarkAsDirty() {
        this.dirty = true;
    }

    public void Resize(int width, int height) {
        this.ColorBuffer = new Color32[width * height];
        if (this.texture != null) {
            UnityEngine.Object.Destroy(this.texture);
        }
        this.texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        this.texture.name = this.name;
        this.texture.wrapMode = this.wrapMode;
        this.texture.filterMode = FilterMode.Point;
        if (!string.IsNullOrEmpty(this.textureName)) {
            Shader.SetGlobalTexture(this.textureName, this.texture);
        }
        this.dirty = true;
    }

    public void AddARenderLookupRenderTexture(string renderTextureName, int width, int height, string[] materialNames, FilterMode filterMode, bool useIntermediateRenderTexture) {
        this.renderTextureName = renderTextureName;
        this.renderFilterMode = filterMode;
        this.useIntermediateRenderTexture = useIntermediateRenderTexture;
        this.renderMaterials = new List<Material>();
        foreach (string materialName in materialNames) {
            Material material = Resources.Load<Material>(materialName);
            if (material == null) {
                Diagnostics.LogWarning("LookupTextureHandler {0}: material {1} not found", this.name, materialName);
                continue;
            }
            this.renderMaterials.Add(new Material(material));
        }
        this.ResizeRenderTexture(width, height);
    }

    public void ResizeRenderTexture(int width, int height) {
        this.ReleaseRenderTextures();
        this.renderTexture = this.CreateRenderTexture(this.renderTextureName, width, height);
        Shader.SetGlobalTexture(this.renderTextureName, this.renderTexture);
        if (this.useIntermediateRenderTexture) {
            this.intermediateRenderTexture = this.CreateRenderTexture(this.renderTextureName + "Intermediate", width, height);
        }
    }

    public void Update(IVideoStateService videoStateService, bool render) {
        // While the device is lost nothing reaches the GPU: stay dirty until it is back
        if (videoStateService != null && videoStateService.DeviceLost) {
            this.dirty = true;
            return;
        }
        if (this.dirty) {
            this.texture.SetPixels32(this.ColorBuffer);
            this.texture.Apply();
            this.dirty = false;
        }
        if (render && this.renderTexture != null) {
            Texture source = this.texture;
            for (int pass = 0; pass < this.renderMaterials.Count; pass++) {
                bool lastPass = pass == this.renderMaterials.Count - 1 || this.intermediateRenderTexture == null;
                RenderTexture target = lastPass ? this.renderTexture : this.intermediateRenderTexture;
                Graphics.SetRenderTarget(target);
                Graphics.DrawTexture(new Rect(0f, 0f, target.width, target.height), source, new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, this.renderMaterials[pass]);
                source = target;
            }
            Graphics.SetRenderTarget(null);
        }
    }

    public void Unload() {
        this.ReleaseRenderTextures();
        if (this.texture != null) {
            UnityEngine.Object.Destroy(this.texture);
            this.texture = null;
        }
        if (this.renderMaterials != null) {
            foreach (Material material in this.renderMaterials) {
                UnityEngine.Object.Destroy(material);
            }
            this.renderMaterials = null;
        }
    }

    private RenderTexture CreateRenderTexture(string renderTextureName, int width, int height) {
        RenderTexture result = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
        result.name = renderTextureName;
        result.filterMode = this.renderFilterMode;
        result.wrapMode = this.wrapMode;
        result.Create();
        return result;
    }

    private void ReleaseRenderTextures() {
        if (this.renderTexture != null) {
            UnityEngine.Object.Destroy(this.renderTexture);
            this.renderTexture = null;
        }
        if (this.intermediateRenderTexture != null) {
            UnityEngine.Object.Destroy(this.intermediateRenderTexture);
            this.intermediateRenderTexture = null;
        }
    }
}
