/*
 * Spawns a GUI prefab instance under the main game screen's world-position container and ties it
 * to this object's transform with screen and world offsets. With xboxControlsOnly set, nothing is
 * spawned unless the pad scheme is active. Visibility is remembered, so SetVisibility works before
 * the GUI exists or when it is never spawned. The spawned instance is destroyed together with this
 * object.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

public class WorldPosGUI : MonoBehaviour
{
    [SerializeField]
    GameObject guiPfb;

    [SerializeField]
    Vector2 screenOffset;

    [SerializeField]
    Vector3 worldOffset;

    [SerializeField]
    bool xboxControlsOnly;

    private AgeTransform guiGOAgeTfm;

    [SerializeField]
    private bool defaultVisibility = true;
    /// <summary>
    /// Starts from defaultVisibility in Awake and is applied to the instance when Start spawns it.
    /// </summary>
    private bool visibility;

    protected virtual void Awake()
    {
        visibility = defaultVisibility;
    }

    // Use this for initialization
	void Start()
    {
        if (!xboxControlsOnly || Cyrotor.Unity.Framework.Services.GetService<IInputService>().CurrentControlScheme == Cyrotor.Unity.Framework.ControlScheme.Pad)
        {
            GameObject guiGo = (GameObject)Instantiate(guiPfb, Vector3.zero, Quaternion.identity);
            GameToScreenPositionSync gameToScreenPos = guiGo.GetComponent<GameToScreenPositionSync>();

            MainGameScreen mainGameScreen = SingletonManager.Get<MainGameScreen>(true);
            guiGo.transform.parent = mainGameScreen.WorldPosGUIContainer;
            gameToScreenPos.GameEntityTfm = transform;
            gameToScreenPos.ScreenOffset = screenOffset;
            gameToScreenPos.WorldOffset = worldOffset;
            guiGOAgeTfm = guiGo.GetComponent<AgeTransform>();
            guiGOAgeTfm.Visible = visibility;
        }
    }

    public void SetVisibility(bool visibility)
    {
        this.visibility = visibility;
        if (guiGOAgeTfm != null)
        {
            guiGOAgeTfm.Visible = this.visibility;
        }
    }

    void OnDestroy()
    {
        if (guiGOAgeTfm != null)
            Destroy(guiGOAgeTfm.gameObject);
    }
}
