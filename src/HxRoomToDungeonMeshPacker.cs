/*
 * Links one room object to its dungeon packer and forwards the object's enable and disable events
 * as room activation changes. Init reports an already active object at once, because OnEnable can
 * run before Init has set the packer.
 */
using UnityEngine;

public class HxRoomToDungeonMeshPacker : MonoBehaviour
{
    HxDungeonMeshPacker                 dungeonMeshPacker;
    int                                 roomIndex;

    public HxRoomToDungeonMeshPacker()
    {
    }

    public void Init(int roomIndex, HxDungeonMeshPacker dungeonMeshPacker)
    {
        this.roomIndex = roomIndex;
        this.dungeonMeshPacker = dungeonMeshPacker;

        if (gameObject.activeSelf)
            this.dungeonMeshPacker.OnRoomEnabled(roomIndex);
    }

    public void OnEnable()
    {
        if (dungeonMeshPacker != null)
        {
            dungeonMeshPacker.OnRoomEnabled(roomIndex);
        }
    }

    public void OnDisable()
    {
        if (dungeonMeshPacker != null)
        {
            dungeonMeshPacker.OnRoomDisabled(roomIndex);
        }
    }
}
