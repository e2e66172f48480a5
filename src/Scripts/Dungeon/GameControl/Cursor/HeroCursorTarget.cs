public class HeroCursorTarget : CursorTarget
{
}
