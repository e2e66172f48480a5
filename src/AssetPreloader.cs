/*
 * Holds inspector lists of manual assets, asset searches and searched assets; the class itself
 * adds no behavior.
 */
using Cyrotor.Unity.Framework;


using UnityEngine;

public class AssetPreloader : MonoBehaviour
{
    [SerializeField]
    private Object[] manualAssets;

    [SerializeField]
    private AssetSearch[] searches;

    [SerializeField]
    private Object[] searchedAssets;
}
