/*
 * Applies the inherited offsets when a started game's session type matches the multiplayer flag,
 * and removes them when it does not. It re-evaluates on every game start between Start and
 * OnDestroy.
 */
using UnityEngine;

public class MultiplayerAgeTransformModifier : AgeTransformModifier
{
    [SerializeField]
    public bool multiplayer = true;

    private void Start()
    {
        var eventService = Cyrotor.Unity.Framework.Services.GetService<IGameEventService>();
        eventService.OnGameStarted += OnGameStarted;
    }

    private void OnGameStarted()
    {
        GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(throwOnError: true);
        bool isMultiplayerSession = gameNetworkManager.IsMultiplayerSession();
        // Example: with multiplayer false and a solo session, the comparison gives true, so the
        // offsets are applied.
        SetModifierApplication(isMultiplayerSession == multiplayer);
    }

    private void OnDestroy()
    {
        var eventService = Cyrotor.Unity.Framework.Services.GetService<IGameEventService>();
        eventService.OnGameStarted -= OnGameStarted;
    }
}
