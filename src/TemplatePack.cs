/*
 * Component that holds a single private serialized prefab reference with no accessor.
 */
using UnityEngine;

public class TemplatePack : MonoBehaviour 
{
    [SerializeField]
    private GameObject prefabTarget;
}
