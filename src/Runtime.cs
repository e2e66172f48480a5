/*
 * Runtime that starts its state machine in the out-of-game state and also registers the lobby
 * state; the statics hold ports, a folder name and a version.
 */
using System;
using Cyrotor.Unity.Runtime;

public class Runtime : Cyrotor.Unity.Runtime.Runtime
{
    public static ushort SteamPort = 8766;
    public static ushort GamePort = 27015;
    public static ushort QueryPort = 27016;
    public static string ModDir = "dungeonoftheendless";
    public static string Version = "1.0.0.0";

    public Runtime()
	{
        this.FiniteStateMachine.RegisterInitialState(new RuntimeState_OutGame());
        this.FiniteStateMachine.RegisterState(new RuntimeState_Lobby());
    }
}
