using System;
using Cyrotor.Unity.Framework;

public interface IVideoStateService : IService
{
    event EventHandler<EventArgs> OnDeviceNoLongerLost;

    bool DeviceLost { get; }
}
