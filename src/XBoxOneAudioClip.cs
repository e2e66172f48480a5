/*
 * Serializable group of audio clips tagged with one XBoxOneAudioClipType value.
 */
using System;
using Cyrotor;
using UnityEngine;

[Serializable]
public struct XBoxOneAudioClip
{
	public XBoxOneAudioClipType Type;

	public AudioClip[] Clips;

}
