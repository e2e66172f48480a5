/*
 * Category button in the construction UI that exposes its own AgeTransform and toggle, both
 * fetched from its GameObject in Awake, and switches a "new" marker on or off.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ConstructionCategoryItem : MonoBehaviour
{
    public delegate void OnSelectedHandler(ConstructionCategoryItem panel);

    // Properties
    public AgeTransform AgeTransform { get; private set; }

    public AgeControlToggle Toggle { get; private set; }

    // Fields
    [SerializeField]
    private AgeTransform newIcon;

    public void SetNewIcon(bool isNew)
    {
        this.newIcon.Visible = isNew;
    }

    // Messages
    private void Awake()
    {
        this.AgeTransform = this.GetComponent<AgeTransform>();
        this.Toggle = this.GetComponent<AgeControlToggle>();
    }
}
