/*
 * Enumerable repository of PlayerController instances with Register and Unregister, plus a
 * settable ActivePlayerController.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;

public interface IPlayerControllerRepositoryService : IEnumerable, IService, IRepositoryService<PlayerController>, IEnumerable<PlayerController>
{
    PlayerController ActivePlayerController
    {
        get;
        set;
    }
}
