/// <summary>
/// Names five target RPCs: setting or clearing an actor, and three inflicted effects.
/// </summary>
public enum AITargetRPC
{
	DoSetActor,
	DoUnsetActor,
	DoInflictTrouble,
	DoInflictPoison,
	DoInflictAttackBurn
}
