/*
 * A floor tile measures its footprint in tiles when Init binds it to its room. It spawns one
 * dust-loot effect per tile cell, and it turns a non-drag left click into a module build request
 * on that room while a construction blueprint is chosen.
 */
using UnityEngine;

public class FloorTile : MonoBehaviour
{
    [SerializeField]
    private GameObject dustLootPfb;

    public float Width { get; private set; }

    public float Height { get; private set; }

    public bool IsDoorFloor { get; set; }

    public bool IsVisible { get; set; }

    private Room parentRoom;

    public void Init(Room parentRoom)
    {
        this.parentRoom = parentRoom;

        Vector3 tileSize = SingletonManager.Get<Dungeon>(true).GetTileSize();

        // Get the tile width and height

        // X main direction
        if (Mathf.Abs(this.transform.forward.x) > 0.9f)
        {
            this.Width = Mathf.Abs(this.transform.localScale.z) / tileSize.x;
        }
        else if (Mathf.Abs(this.transform.right.x) > 0.9f)
        {
            this.Width = Mathf.Abs(this.transform.localScale.x) / tileSize.x;
        }
        else // Z main direction
        {
            this.Width = Mathf.Abs(this.transform.localScale.y) / tileSize.x;
        }

        // Z main direction
        if (Mathf.Abs(this.transform.forward.z) > 0.9f)
        {
            this.Height = Mathf.Abs(this.transform.localScale.z) / tileSize.z;
        }
        else if (Mathf.Abs(this.transform.right.z) > 0.9f)
        {
            this.Height = Mathf.Abs(this.transform.localScale.x) / tileSize.z;
        }
        else // X main direction
        {
            this.Height = Mathf.Abs(this.transform.localScale.y) / tileSize.z;
        }
    }

    public void PlayDustLootVFX(int dustLootAmount, Vector3 targetPosition)
    {
        Vector3 tileSize = SingletonManager.Get<Dungeon>(true).GetTileSize();

        // The offsets are centred on the tile, one per cell; a Width of 3 gives -1, 0 and 1, and a
        // Width of 2 gives -0.5 and 0.5.
        for (float x = -(Width - 1.0f) / 2.0f; x <= (Width - 1.0f) / 2.0f; ++x)
        {
            for (float z = -(Height - 1.0f) / 2.0f; z <= (Height - 1.0f) / 2.0f; ++z)
            {
                GameObjectPoolManager gameObjectPoolManager = SingletonManager.Get<GameObjectPoolManager>(true);
                // Each effect comes from the pool manager, is parented to the tile, and then gets
                // the loot amount and the target to fly to.
                GameObject dustELootVfx = gameObjectPoolManager.Instantiate(this.dustLootPfb, base.transform.position + (x * Vector3.right * tileSize.z) + (z * Vector3.forward * tileSize.z), base.transform.rotation, base.transform);

                RoomDustLootVFX roomDustLootVFX = dustELootVfx.GetComponent<RoomDustLootVFX>();
                roomDustLootVFX.Init(dustLootAmount, targetPosition);
            }
        }
    }

    void Awake()
    {
        this.IsDoorFloor = false;
    }

    private void OnLeftClickUp(ClickUpInfo clickInfo)
    {
        // Clicks that were drags are ignored, so panning the camera does not start a build.
        if (clickInfo.Dragged)
        {
            return;
        }

        string constructionBPName = Cyrotor.Unity.Framework.Services.GetService<IGameControlService>().ConstructionBPName;
        if (constructionBPName != null)
        {
            // The build happens only when no UI covers the mouse; it goes at the world point where
            // the click went down and is owned by the local player.
            if (!AgeManager.IsMouseCovered)
            {
                ulong localPlayer = SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID();
                this.parentRoom.BuildModuleAtPosition(constructionBPName, clickInfo.ClickDownInfo.WorldPosition, localPlayer);
            }
        }
    }
}
