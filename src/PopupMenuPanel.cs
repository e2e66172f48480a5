/*
 * Keeps a static stack of open popup panels so that escape can close the most recently shown one.
 * Panels join the stack after their show finishes and leave it after their hide finishes.
 * RequesterPanel uses the same registration.
 */
using System.Collections;
using System.Collections.Generic;

public class PopupMenuPanel : AutoCloseGuiPanel, IPopupMenuPanel
{
    /// <summary>
    /// Shared by every popup, and its last entry is the top.
    /// </summary>
    private static List<IPopupMenuPanel> registeredPopupMenuPanels = new List<IPopupMenuPanel>();

    public static IPopupMenuPanel GetTopPopupMenuPanel()
    {
        if (registeredPopupMenuPanels.Count > 0)
        {
            return registeredPopupMenuPanels[registeredPopupMenuPanels.Count - 1];
        }

        return null;
    }

    public static void RegisterPopupMenuPanel(IPopupMenuPanel popupMenuPanel)
    {
        registeredPopupMenuPanels.Add(popupMenuPanel);
    }

    public static void UnregisterPopupMenuPanel(IPopupMenuPanel popupMenuPanel)
    {
        registeredPopupMenuPanels.Remove(popupMenuPanel);
    }

    public static void CloseTopPopupMenuPanelForEscapeBehavior()
    {
        IPopupMenuPanel popupMenuPanel = GetTopPopupMenuPanel();
        // An empty stack gives null, and escape then does nothing.
        if (popupMenuPanel != null)
        {
            popupMenuPanel.OnEscapeBehavior();
        }
    }

    public virtual void OnEscapeBehavior()
    {
        Hide();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        RegisterPopupMenuPanel(this);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
        UnregisterPopupMenuPanel(this);
    }
}
