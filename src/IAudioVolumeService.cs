/*
 * Service contract with a getter and a setter for each of the master, BGM, ambiance, SFX and GUI
 * volumes, and an event for volume changes.
 */
using Cyrotor.Unity.Framework;

public interface IAudioVolumeService : IService
{
	event OnAudioVolumesChangedEventHandler OnAudioVolumesChanged;

	float GetMasterVolume();

	float GetBGMVolume();

	float GetAmbianceVolume();

	float GetSFXVolume();

	float GetGUIVolume();

	void SetMasterVolume(float volume);

	void SetBGMVolume(float volume);

	void SetAmbianceVolume(float volume);

	void SetSFXVolume(float volume);

	void SetGUIVolume(float volume);
}
