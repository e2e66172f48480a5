/// <summary>
/// An InventoryPanel subclass that adds no members of its own.
/// </summary>
public class SubInventoryPanel : InventoryPanel
{
}
