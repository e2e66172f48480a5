/*
 * A skill item that, on Awake, caches its row-selectable component for others to read.
 */
using Cyrotor;
using UnityEngine;

public class PassiveSkillItem : SkillItem
{

    public AGERowSelectable RowSelectable { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        RowSelectable = GetComponent<AGERowSelectable>();
    }

}
