using System.Collections;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Audio;

/// <summary>
/// Specializes the Cyrotor.Unity.Audio.AudioManager.
/// </summary>
[System.Serializable]
public class AudioManager : Cyrotor.Unity.Audio.AudioManager
{

    /// <summary>
    /// Prepares the service.
    /// </summary>
    /// <returns>
    /// The next awaited object.
    /// </returns>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        this.SetAmbientReverb((StaticString)"Dungeons_01");
    }


}
