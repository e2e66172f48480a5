/*
 * On Awake, keeps one of two serialized content objects based on the dungeon's ship config name.
 * The special content stays when the name matches and the normal content otherwise; the other
 * object is destroyed immediately.
 */
using UnityEngine;
using Cyrotor;

public class SelectContentByShipConfig : MonoBehaviour 
{       
    [SerializeField]
    private string specialShipConfigName;

    [SerializeField]
    private GameObject normalContent;

    [SerializeField]
    private GameObject specialContent;


	private void Awake() 
    {
        var dungeon = SingletonManager.Get<Dungeon>();
        // Without a registered Dungeon, neither object is destroyed or activated, so both keep
        // their scene state.
        if (dungeon != null)
        {
            if (dungeon.ShipConfig.Name == specialShipConfigName)
            {
                DestroyImmediate(normalContent);
                specialContent.SetActive(true);
            }
            else
            {
                DestroyImmediate(specialContent);
                normalContent.SetActive(true);
            }
        }
	}
}
