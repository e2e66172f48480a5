/*
 * Disposable game client contract; Disconnect takes a reason and error code, which default to
 * Default and 0.
 */
using System;

public interface IGameClient : IDisposable, IGameInterface
{
	void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0);
}
