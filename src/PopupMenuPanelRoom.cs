/*
 * Before showing, selects the room returned by GetRoom for moving and hides the stele panel. The
 * base GetRoom returns null, so no room is selected unless a subclass overrides it.
 */
using System.Collections;

public class PopupMenuPanelRoom : PopupMenuPanel
{
    protected SelectableManager selectableManager;

    protected override IEnumerator OnShow(params object[] parameters)
    {
        if (this.selectableManager == null)
        {
            this.selectableManager = SingletonManager.Get<SelectableManager>();
        }

        Room room = this.GetRoom();
        if (room != null)
        {
            this.selectableManager.Select(room.SelectableForMove);
        }

        SingletonManager.Get<StelePanel>().HideWhenFinishedShowing(false);
        yield return base.OnShow(parameters);
    }

    protected virtual Room GetRoom()
    {
        return null;
    }
}
