/*
 * Destroys a set of objects once, when a subclass condition holds, at Awake or at Start depending
 * on destroyOnAwake. Init runs the check, and subclasses may override it to defer the check.
 */
using UnityEngine;

public abstract class DestroyerByCondition : MonoBehaviour
{
    [SerializeField]
    private Object[] targets;

    [SerializeField]
    private bool destroyOnAwake;

    private void Awake()
    {
        if (destroyOnAwake)
            Init();
    }

    private void Start()
    {
        if (!destroyOnAwake)
            Init();
    }

    protected virtual void Init()
    {
        CheckDestruction();
    }

    protected abstract bool CheckCondition();

    protected void CheckDestruction()
    {
        if (CheckCondition())
            DestroyTargets();
    }

    private void DestroyTargets()
    {
        // A missing or empty list falls back to this component's own game object, and that
        // fallback is written into the field.
        if (this.targets == null || targets.Length < 1)
            this.targets = new Object[1] { gameObject };
        int targetsLength = targets.Length;
        for (int i = 0; i < targetsLength; i++)
        {
            Object target = targets[i];
            if (target is GameObject)
            {
                var targetGO = ((GameObject)target);
                AgeTransform ageTransform = targetGO.GetComponent<AgeTransform>();
                if (ageTransform != null)
                {
                    // Before a game object is destroyed, an auto-resizing parent has its matching
                    // width or height zeroed, as AgeTransformModifier does when hiding.
                    AgeTransform panelAg = ageTransform.GetParent();
                    if (panelAg != null)
                    {
                        if (panelAg.AutoResizeWidth)
                        {
                            panelAg.Width = 0f;
                        }
                        if (panelAg.AutoResizeHeight)
                        {
                            panelAg.Height = 0f;
                        }
                    }
                }
            }
            // A component target is destroyed on its own, and its game object stays.
            Destroy(target);
        }
    }
}
