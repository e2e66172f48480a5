public class SubInventoryPanel : InventoryPanel
{
}
