/*
 * Makes the framework runtime manager create this program's Runtime class.
 */
using System;
using Cyrotor.Unity.Runtime;
using UnityEngine;

[Serializable]
public class RuntimeManager : Cyrotor.Unity.Runtime.RuntimeManager
{
    public RuntimeManager()
    {
        this.RuntimeClass = typeof(Runtime);
    }
}
