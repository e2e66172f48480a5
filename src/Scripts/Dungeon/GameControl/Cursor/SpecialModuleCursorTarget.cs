public class SpecialModuleCursorTarget : CursorTarget
{
}
