using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class LightToLightManagerAdder : MonoBehaviour {
    public Shader[] impactedShaders;
    public Shader[] convertedShaders;

    private ILightManagerService lightManagerService;
    private List<int> lightIndexes = new List<int>();

    public void LoadFrom(LightToLightManagerAdder other) {
        this.impactedShaders = other.impactedShaders;
        this.convertedShaders = other.convertedShaders;
    }

    public void ConvertAllMaterialNow() {
        // Materials whose shader the light manager must light get a copy with the converted shader
        if (this.impactedShaders != null && this.convertedShaders != null) {
            foreach (Renderer renderer in this.GetComponentsInChildren<Renderer>(true)) {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++) {
                    int shaderIndex = materials[i] != null ? Array.IndexOf(this.impactedShaders, materials[i].shader) : -1;
                    if (shaderIndex >= 0 && shaderIndex < this.convertedShaders.Length) {
                        materials[i] = new Material(materials[i]);
                        materials[i].shader = this.convertedShaders[shaderIndex];
                    }
                }
                renderer.sharedMaterials = materials;
            }
        }

        // Lights are handed to the light manager
        this.lightManagerService = Services.GetService<ILightManagerService>();
        if (this.lightManagerService == null) {
            Diagnostics.LogWarning("LightToLightManagerAdder: no light manager, lights of {0} are not added", this.name);
            return;
        }
        foreach (Light light in this.GetComponentsInChildren<Light>(true)) {
            this.lightIndexes.Add(this.lightManagerService.RegisterLight(light, true, false));
        }
    }

    protected void OnDestroy() {
        if (this.lightManagerService != null) {
            foreach (int lightIndex in this.lightIndexes) {
                this.lightManagerService.UnregisterLight(lightIndex);
            }
        }
        this.lightIndexes.Clear();
    }
}
