/*
 * Registers itself as the IVideoStateService and tracks graphics device loss and OS suspend state.
 * Device loss is flagged either by OnDeviceLostDetected or by a 16x16 probe render texture that
 * LateUpdate finds no longer created. At the end of each LateUpdate the frame's flag moves into
 * lastFrameDeviceLostDetected and is cleared, and OnDeviceLost or OnDeviceNoLongerLost fires only
 * when that stored value changes. Suspend and resume come from SystemEvents.PowerModeChanged, and
 * enabling or disabling the component switches global shader keywords between the in-game and
 * default renderer variants.
 */
using UnityEngine;

using System;
using Cyrotor.Unity.Framework;
using Microsoft.Win32;

public class VideoStateManager : MonoBehaviour, IVideoStateService
{
    private bool lastFrameDeviceLostDetected;
    private bool thisFrameDeviceLostDetected;
    private bool operatingSystemIsSuspended;

    private RenderTexture renderTexture;

    private static readonly string DefaultRendererShaderKeyword = "DEFAULT_RENDERER";
    private static readonly string InGameRendererShaderKeyword = "INGAME_RENDERER";

    public event EventHandler<EventArgs> OnDeviceLost;
    public event EventHandler<EventArgs> OnDeviceNoLongerLost;

    public bool DeviceLost
    {
        get
        {
            // A single detection keeps this true from the moment it is flagged until the
            // LateUpdate of the following frame.
            return this.thisFrameDeviceLostDetected || this.lastFrameDeviceLostDetected;
        }
    }

    public bool OsIsSuspended
    {
        get
        {
            return this.operatingSystemIsSuspended;
        }
    }

    public void Awake()
    {
        SystemEvents.PowerModeChanged += OnPowerModeChangedEvent;
        Cyrotor.Unity.Framework.Services.AddService<IVideoStateService>(this);
    }

    public void OnEnable()
    {
        EnableInGameRenderer();
    }

    public void OnDisable()
    {
        DisableInGameRenderer();
    }

    public void OnDeviceLostDetected()
    {
        this.thisFrameDeviceLostDetected = true;
    }

    public void LateUpdate()
    {
        // This is to fix a bug in Unity that sometime does not detect DeviceLost
        // http://forum.unity3d.com/threads/render-targets-is-removed-every-time-hibernate.244444/#post-1579119
        if (this.renderTexture == null)
        {
            // Created lazily on the first LateUpdate; Create allocates its GPU resource.
            this.renderTexture = new RenderTexture(16, 16, 0, RenderTextureFormat.ARGB32);
            this.renderTexture.name = "VideoStateManager.renderTexture";
            this.renderTexture.Create();
        }

        bool renderTextureDied = (!this.renderTexture.IsCreated());

        // The probe is recreated so that a later loss can be detected again.
        if (renderTextureDied)
        {
            this.OnDeviceLostDetected();
            this.renderTexture.Create();
        }

        // Trace: a loss in frame N moves the value from false to true and raises OnDeviceLost. No
        // detection in frame N+1 moves it back and raises OnDeviceNoLongerLost. Detections in
        // consecutive frames raise nothing further.
        bool lastFrameWasLost = this.lastFrameDeviceLostDetected;
        this.lastFrameDeviceLostDetected = this.thisFrameDeviceLostDetected;

        if (lastFrameWasLost != this.lastFrameDeviceLostDetected)
        {
            if (this.lastFrameDeviceLostDetected)
            {
                Cyrotor.Diagnostics.Log("VideoStateManager : Device lost");
                if (this.OnDeviceLost != null)
                {
                    this.OnDeviceLost(this, new EventArgs());
                }
            }
            else
            {
                Cyrotor.Diagnostics.Log("VideoStateManager : Device is no longer lost");
                if (this.OnDeviceNoLongerLost != null)
                {
                    this.OnDeviceNoLongerLost(this, new EventArgs());
                }
            }
        }

        // Cleared after the transfer so that each frame starts undetected.
        this.thisFrameDeviceLostDetected = false;
    }

    private void OnPowerModeChangedEvent(object sender, PowerModeChangedEventArgs e)
    {
        switch (e.Mode)
        {
            case PowerModes.Resume:
                {
                    this.operatingSystemIsSuspended = false;
                    Cyrotor.Diagnostics.Log("OnPowerModeChangedEvent : OS Is Resumed");
                    break;
                }
            case PowerModes.Suspend:
                {
                    this.operatingSystemIsSuspended = true;
                    Cyrotor.Diagnostics.Log("OnPowerModeChangedEvent : OS Is Suspended");
                    break;
                }
        }
    }

    private static void EnableInGameRenderer()
    {
        // The two keywords are always set opposite to each other, so exactly one renderer variant
        // is active.
        Shader.DisableKeyword(DefaultRendererShaderKeyword);
        Shader.EnableKeyword(InGameRendererShaderKeyword);
        Cyrotor.Diagnostics.Log("Enable InGame renderer", new object[0]);
    }

    private static void DisableInGameRenderer()
    {
        Shader.EnableKeyword(DefaultRendererShaderKeyword);
        Shader.DisableKeyword(InGameRendererShaderKeyword);
        Cyrotor.Diagnostics.Log("Disable InGame renderer", new object[0]);
    }
}
