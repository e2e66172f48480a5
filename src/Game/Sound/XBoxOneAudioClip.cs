using System;
using Cyrotor;
using UnityEngine;
using Cyrotor.Xml;

[Serializable]
public struct XBoxOneAudioClip
{
	public XBoxOneAudioClipType Type;

	public AudioClip[] Clips;

}
