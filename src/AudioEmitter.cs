using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class adds event disposal management to the regular AudioEmitter.
/// </summary>
public class AudioEmitter : Cyrotor.Unity.Audio.AudioEmitter
{
    private Dictionary<StaticString, List<FMOD.Event>> playingEventsByName = new Dictionary<StaticString, List<FMOD.Event>>();

    /// <summary>
    /// Plays an event. If the event was already playing and if onlyOneEvent is true, return null else return the event handle.
    /// </summary>
    public FMOD.Event PlayAndStoreEvent(StaticString eventName, bool onlyOneEvent = false, params object[] parameters)
    {
        List<FMOD.Event> playingEvents;
        if (this.playingEventsByName.TryGetValue(eventName, out playingEvents))
        {
            if (onlyOneEvent && playingEvents.Count > 0)
            {
                return null;
            }
        }
        else
        {
            playingEvents = new List<FMOD.Event>();
            this.playingEventsByName.Add(eventName, playingEvents);
        }

        var eventHandle = this.PlayEvent(eventName, parameters);
        playingEvents.Add(eventHandle);
        return eventHandle;
    }

    /// <summary>
    /// Stops all playing events associated with the specified event name.
    /// </summary>
    public void StopStoredEvents(StaticString eventName)
    {
        List<FMOD.Event> playingEvents;
        if (!this.playingEventsByName.TryGetValue(eventName, out playingEvents))
        {
            return;
        }

        if (playingEvents != null)
        {
            for (int i = 0; i < playingEvents.Count; i++)
            {
                var eventHandle = playingEvents[i];
                this.StopEvent(eventHandle, true);
            }

            playingEvents.Clear();
        }
    }

    private void OnDestroy()
    {
        var eventNameEnumerator = playingEventsByName.Keys.GetEnumerator();
        while (eventNameEnumerator.MoveNext())
        {
            StaticString eventName = eventNameEnumerator.Current;
            var playingEvents = playingEventsByName[eventName];

            if (playingEvents != null)
            {
                for (int i = 0; i < playingEvents.Count; i++)
                {
                    var eventHandle = playingEvents[i];
                    this.StopEvent(eventHandle, true);
                }
            }
        }

        this.playingEventsByName.Clear();

        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
