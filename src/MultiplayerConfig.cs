/*
 * Global multiplayer switches held as mutable static fields. The unassigned flags start false, the
 * three Split flags set here start true, and the cooldown starts at 1.
 */
using Cyrotor;

public class MultiplayerConfig
{
	public static bool SplitInventory = true;

	public static bool SplitFIS = true;

	public static bool SplitFISIncome = true;

	public static float RoomPowerChangeCooldown = 1f;

	public static bool OneCrystalPerPlayer;

	public static bool AllPlayersMustSurvive;

	public static bool SplitRoomPowering;

	public static bool SplitBluePrints;

	public static bool SplitDust;
}
