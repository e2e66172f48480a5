/*
 * HashGame returns a string hash of the game, resetting by default; GetCurrentHash returns the
 * current one.
 */
using Cyrotor.Unity.Framework;

public interface IHashService : IService
{
    string HashGame(bool resetHash = true);

    string GetCurrentHash();
}
