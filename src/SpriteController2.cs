/*
 * Only stores a sprite, an offset and a texture rectangle as serialized fields; the class has no
 * logic of its own.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpriteController2 : MonoBehaviour
{
    [SerializeField]
    private Sprite spriteData;

    [SerializeField]
    private Vector2 spriteOffset;

    [SerializeField]
    private Rect textureZone;

    public SpriteController2()
	{
	}
}
