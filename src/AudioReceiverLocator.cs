using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

/// <summary>
/// This class makes it so that the FMOD listener is always positioned between the ground and the camera.
/// </summary>
public class AudioReceiverLocator : Cyrotor.Unity.Framework.Behaviour
{
    public float GroundDistancePercent;
    Transform parentTransform;

    protected override IEnumerator Start()
    {
        Diagnostics.Assert(this.transform != null);
        this.parentTransform = this.transform.parent;
        yield break;
    }

    protected virtual void LateUpdate()
    {
        Diagnostics.Assert(this.transform != null && this.parentTransform != null);

        float cameraDistance = this.parentTransform.position.y / Mathf.Cos((90 - this.parentTransform.eulerAngles.x) * Mathf.Deg2Rad);
        this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, cameraDistance * this.GroundDistancePercent);
    }
}
