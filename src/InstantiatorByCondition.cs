/*
 * Acts as a placeholder. On Awake it checks a subclass condition and, if it holds, creates the
 * prefab in its own place. It then destroys its own game object either way.
 */
using UnityEngine;

public abstract class InstantiatorByCondition : MonoBehaviour
{
    [SerializeField]
    private GameObject prefab;

    [SerializeField]
    private string prefabPath;

    private void Awake()
    {
        Init();
    }

    protected virtual void Init()
    {
        CheckInstantiation();
    }

    protected abstract bool CheckCondition();

    protected void CheckInstantiation()
    {
        if (CheckCondition())
            InstantiatePrefab();
        Destroy(this.gameObject);
    }

    private void InstantiatePrefab()
    {
        Transform tf = this.transform;

        // A prefab loaded from the Resources path is stored in the field.
        if (prefab == null && !string.IsNullOrEmpty(prefabPath))
        {
            prefab = Resources.Load(prefabPath, typeof(GameObject)) as GameObject;
        }

        if (prefab == null)
        {
            Debug.LogError("Unable to find asset at path " + prefabPath);
            return;
        }
        // The copy takes the placeholder's position, rotation, parent and local scale.
        var instancedGoTfm = (Instantiate(prefab, tf.position, tf.rotation) as GameObject).transform;
        instancedGoTfm.parent = tf.parent;
        instancedGoTfm.localScale = tf.localScale;

        var guiPanel = instancedGoTfm.GetComponent<GuiPanel>();
        if (guiPanel != null)
        {
            // A GuiPanel on the copy's root is initialized, loaded and hidden, in that order.
            guiPanel.Initialize();
            guiPanel.Load();
            guiPanel.Hide(false);
        }
    }
}
