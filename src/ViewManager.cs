/*
 * Empty serializable subclass of the framework view manager, declared in the global namespace.
 */
using System;
using Cyrotor.Unity.View;

[Serializable]
public class ViewManager : global::Cyrotor.Unity.View.ViewManager
{
}
