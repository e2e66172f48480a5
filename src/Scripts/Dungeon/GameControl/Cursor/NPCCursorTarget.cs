public class NPCCursorTarget : CursorTarget
{
}
