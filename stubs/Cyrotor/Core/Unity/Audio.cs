// Replacement for the framework's audio (plain stand-in, no sound): keeps the volumes in the settings registry and what plays, logs the events it is asked to play.
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	public interface IAudioService
	{
		float MasterVolume { get; set; }

		float MusicVolume { get; set; }

		float SFXVolume { get; set; }

		float AmbianceVolume { get; set; }

		float GUIVolume { get; set; }

		bool IsEventPlaying(FMOD.Event audioEvent);

		void SetCategoryVolume(string category, float volume, float fadeDuration = 0f);
	}
}

namespace Cyrotor.Unity.Audio
{
	public interface IAudioEventService
	{
		FMOD.Event Play2DEvent(string eventName);

		void StopEvent(FMOD.Event audioEvent, bool fadeOut = false, bool release = false);
	}

	public interface IAudioLayeredMusicService
	{
		string CurrentLayeredMusicName { get; }

		LayeredEvent PlayLayeredMusic(string musicName, string eventName, int layerCount = 1);

		void NextLayeredMusicTrack(string musicName, bool keyOff);

		void StopMusic(object musicName);

		void StopAllMusics();
	}

	public class LayeredEvent
	{
		internal LayeredEvent(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }

		internal int Track { get; set; }

		public void KeyOff()
		{
			Diagnostics.Log("[Audio] Key off {0}.", this.Name);
		}
	}

	public class AudioManager : Manager, IAudioService, IAudioEventService, IAudioLayeredMusicService
	{
		private static readonly HashSet<FMOD.Event> playing = new HashSet<FMOD.Event>();

		private readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();

		private readonly Dictionary<string, LayeredEvent> musics = new Dictionary<string, LayeredEvent>();

		// The volumes are settings: kept in the registry (saved with it, read back at start).
		public float MasterVolume
		{
			get { return Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/MasterVolume", 1f); }
			set { Cyrotor.Unity.Framework.Application.Registry.SetValue<float>("Settings/Audio/MasterVolume", value); }
		}

		public float MusicVolume
		{
			get { return Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/MusicVolume", 1f); }
			set { Cyrotor.Unity.Framework.Application.Registry.SetValue<float>("Settings/Audio/MusicVolume", value); }
		}

		public float SFXVolume
		{
			get { return Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/SFXVolume", 1f); }
			set { Cyrotor.Unity.Framework.Application.Registry.SetValue<float>("Settings/Audio/SFXVolume", value); }
		}

		public float AmbianceVolume
		{
			get { return Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/AmbianceVolume", 1f); }
			set { Cyrotor.Unity.Framework.Application.Registry.SetValue<float>("Settings/Audio/AmbianceVolume", value); }
		}

		public float GUIVolume
		{
			get { return Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/GUIVolume", 1f); }
			set { Cyrotor.Unity.Framework.Application.Registry.SetValue<float>("Settings/Audio/GUIVolume", value); }
		}

		public string CurrentLayeredMusicName { get; private set; }

		internal string AmbientReverb { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IAudioService>(this);
			Services.AddService<IAudioEventService>(this);
			Services.AddService<IAudioLayeredMusicService>(this);
		}

		internal static FMOD.Event Play(string eventName)
		{
			Diagnostics.Log("[Audio] Play {0}", eventName);
			FMOD.Event audioEvent = new FMOD.Event();
			AudioManager.playing.Add(audioEvent);
			return audioEvent;
		}

		internal static void Stop(FMOD.Event audioEvent)
		{
			if (audioEvent != null && AudioManager.playing.Remove(audioEvent))
			{
				audioEvent.stop();
			}
		}

		public bool IsEventPlaying(FMOD.Event audioEvent)
		{
			return audioEvent != null && AudioManager.playing.Contains(audioEvent);
		}

		public void SetCategoryVolume(string category, float volume, float fadeDuration = 0f)
		{
			this.categoryVolumes[category] = volume;
		}

		public FMOD.Event Play2DEvent(string eventName)
		{
			return AudioManager.Play(eventName);
		}

		public void StopEvent(FMOD.Event audioEvent, bool fadeOut = false, bool release = false)
		{
			AudioManager.Stop(audioEvent);
		}

		public void SetAmbientReverb(StaticString reverb)
		{
			this.AmbientReverb = reverb;
		}

		public LayeredEvent PlayLayeredMusic(string musicName, string eventName, int layerCount = 1)
		{
			Diagnostics.Log("[Audio] Play music {0} ({1}, {2} layers)", musicName, eventName, layerCount);
			LayeredEvent music = new LayeredEvent(musicName);
			this.musics[musicName] = music;
			this.CurrentLayeredMusicName = musicName;
			return music;
		}

		public void NextLayeredMusicTrack(string musicName, bool keyOff)
		{
			LayeredEvent music;
			if (this.musics.TryGetValue(musicName, out music))
			{
				music.Track++;
				Diagnostics.Log("[Audio] Music {0} track {1}", musicName, music.Track);
			}
		}

		public void StopMusic(object musicName)
		{
			string name = musicName == null ? null : musicName.ToString();
			if (name != null && this.musics.Remove(name))
			{
				Diagnostics.Log("[Audio] Stop music {0}", name);
			}
			if (this.CurrentLayeredMusicName == name)
			{
				this.CurrentLayeredMusicName = null;
			}
		}

		public void StopAllMusics()
		{
			this.musics.Clear();
			this.CurrentLayeredMusicName = null;
		}
	}

	public class AudioEmitter : MonoBehaviour, IDisposable
	{
		public bool IsReady
		{
			get
			{
				return true;
			}
		}

		public FMOD.Event PlayEvent(string eventName, params object[] parameters)
		{
			return AudioManager.Play(eventName);
		}

		public void StopEvent(FMOD.Event audioEvent, bool fadeOut)
		{
			AudioManager.Stop(audioEvent);
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class AudioReceiver : MonoBehaviour
	{
	}
}
