using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Game;

public class AudioVolumeManager : Manager, IAudioVolumeService, IService
{
	private IAudioService audioManager;

	public event OnAudioVolumesChangedEventHandler OnAudioVolumesChanged;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		this.SetLastError(0, "Waiting for service dependencies...");

		// Bind AudioManager
		yield return base.BindService<IAudioService>(delegate(IAudioService service)
		{
			this.audioManager = service;
		});

		Services.AddService<IAudioVolumeService>(this);
	}

	public float GetMasterVolume()
	{
		return this.audioManager.MasterVolume;
	}

	public float GetBGMVolume()
	{
		return this.audioManager.MusicVolume;
	}

	public float GetAmbianceVolume()
	{
		return this.audioManager.AmbianceVolume;
	}

	public float GetSFXVolume()
	{
		return this.audioManager.SFXVolume;
	}

	public float GetGUIVolume()
	{
		return this.audioManager.GUIVolume;
	}

	public void SetMasterVolume(float volume)
	{
		this.audioManager.MasterVolume = volume;
		if (this.OnAudioVolumesChanged != null)
		{
			this.OnAudioVolumesChanged();
		}
	}

	public void SetBGMVolume(float volume)
	{
		this.audioManager.MusicVolume = volume;
		if (this.OnAudioVolumesChanged != null)
		{
			this.OnAudioVolumesChanged();
		}
	}

	public void SetAmbianceVolume(float volume)
	{
		this.audioManager.AmbianceVolume = volume;
		if (this.OnAudioVolumesChanged != null)
		{
			this.OnAudioVolumesChanged();
		}
	}

	public void SetSFXVolume(float volume)
	{
		this.audioManager.SFXVolume = volume;
		if (this.OnAudioVolumesChanged != null)
		{
			this.OnAudioVolumesChanged();
		}
	}

	public void SetGUIVolume(float volume)
	{
		this.audioManager.GUIVolume = volume;
		if (this.OnAudioVolumesChanged != null)
		{
			this.OnAudioVolumesChanged();
		}
	}


}
