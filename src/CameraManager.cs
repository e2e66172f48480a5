/*
 * Empty serializable subclass of the framework camera manager, declared in the global namespace.
 */
using System;
using Cyrotor.Unity.View;

[Serializable]
public class CameraManager : global::Cyrotor.Unity.View.CameraManager
{
}
