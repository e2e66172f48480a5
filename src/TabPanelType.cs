/// <summary>
/// Names five tab panels, implicitly numbered 0 to 4 in declaration order.
/// </summary>
internal enum TabPanelType
{
	Stats,
	Equipment,
	Skills,
	PlayerList,
	System
}
