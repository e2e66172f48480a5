/*
 * Plays or stops a fixed set of particle systems together, passing applyOnChildren so each
 * system's children follow. Start performs whichever action onStart selects.
 */
using Cyrotor;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SubVfxController : MonoBehaviour
{
    [SerializeField]
    protected bool applyOnChildren;

    [SerializeField]
    protected SubVfxController.ActionType onStart;

    [SerializeField]
    protected ParticleSystem[] particleSystems;

    public SubVfxController()
	{
	}

    /// <summary>
    /// Each entry is asserted non-null before it is played; Stop checks its entries the same way.
    /// </summary>
    public void Play()
    {
        for (int i = 0; i < (int)this.particleSystems.Length; i++)
        {
            Diagnostics.Assert(this.particleSystems[i] != null);
            this.particleSystems[i].Play(this.applyOnChildren);
        }
    }

    public void Stop()
    {
        for (int i = 0; i < (int)this.particleSystems.Length; i++)
        {
            Diagnostics.Assert(this.particleSystems[i] != null);
            this.particleSystems[i].Stop(this.applyOnChildren);
        }
    }

    void Start()
    {
        switch (this.onStart)
        {
            case SubVfxController.ActionType.Nothing:
            {
                break;
            }
            case SubVfxController.ActionType.Play:
            {
                this.Play();
                break;
            }
            case SubVfxController.ActionType.Stop:
            {
                this.Stop();
                break;
            }
        }
    }

    /// <summary>
    /// Nothing leaves the particle systems untouched at Start; Play and Stop run the matching
    /// public method.
    /// </summary>
    protected enum ActionType
    {
        Nothing,
        Play,
        Stop
    }
}
