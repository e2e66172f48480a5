/// <summary>
/// Special module hover target that keeps the base behaviour unchanged: always active, using the
/// inspector-set hover texture.
/// </summary>
public class SpecialModuleCursorTarget : CursorTarget
{
}
