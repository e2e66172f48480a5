/*
 * Serializable pairing of a texture with a DateStr string for loading images.
 */
using System;
using UnityEngine;

[Serializable]
public struct LoadingImageOverride
{
    public Texture Texture;
    public string DateStr;
}
