using Cyrotor;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class AudioReceiver : Cyrotor.Unity.Audio.AudioReceiver
{
}
