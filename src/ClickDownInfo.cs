using UnityEngine;

public class ClickDownInfo
{
    public ClickDownInfo(Collider hitCollider, Vector3 worldPosition, int index, int hitCount)
    {
        this.HitCollider = hitCollider;
        this.WorldPosition = worldPosition;
        this.Index = index;
    }

    public Collider HitCollider { get; private set; }
    public Vector3 WorldPosition { get; private set; }
    public int Index { get; private set; }
}
