/*
 * Shows one multiplayer lobby as a list row and passes clicks on it to the owning session list.
 * Bind stores the lobby description and the parent panel, and RefreshContent needs that binding to
 * fill the host name, the member count and the name tint. A click on a full lobby raises an error
 * notification and does not reach the parent.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameSessionLine : MonoBehaviour
{
    [SerializeField]
    private AgePrimitiveLabel nameLabel;

    [SerializeField]
    private AgePrimitiveLabel slotFillingLabel;

    [SerializeField]
    private Color defaultColor;

    [SerializeField]
    private Color wrongHashColor;

    [SerializeField]
    private Color mpSaveColor;

    public AGERowSelectable RowSelectable;

    private SessionListPanel Parent;

    public LobbyDescription LobbyDescription { get; private set; }

    public void Bind(LobbyDescription lobbyDescription, SessionListPanel parent)
    {
        this.LobbyDescription = lobbyDescription;
        this.Parent = parent;
    }

    public void Unbind()
    {
        this.LobbyDescription = null;
        this.Parent = null;
    }

    public void RefreshContent()
    {
        // Reached before any Bind or after Unbind; the row keeps its previous text and tint.
        if (this.LobbyDescription == null)
        {
            Diagnostics.LogError("Trying to refresh a GameSessionLine that doesn't have a LobbyDescription");
            return;
        }

        this.nameLabel.Text = AgeLocalizer.Instance.LocalizeString("%MPSessionName").Replace("$HostName", this.LobbyDescription.Name);
        // Current members over capacity, for example 3 of 4 players gives "3/4".
        this.slotFillingLabel.Text = string.Format("{0}/{1}", this.LobbyDescription.NumberOfLobbyMembers, this.LobbyDescription.MaximumNumberOfPlayers);

        // The save-key test runs first, so a lobby with a save key gets the save tint and a
        // cleared tooltip even when its version or checksum differs.
        if (!string.IsNullOrEmpty(this.LobbyDescription.SaveKey))
        {
            this.nameLabel.TintColor = mpSaveColor;

            // clean up potential wrong hash tooltip
            this.nameLabel.AgeTransform.AgeTooltip.Content = null;
        }
        else if (!IsSameVersion())
        {
            this.nameLabel.TintColor = wrongHashColor;
        }
        else
        {
            this.nameLabel.TintColor = defaultColor;

            // clean up potential wrong hash tooltip
            this.nameLabel.AgeTransform.AgeTooltip.Content = null;
        }
    }

    private bool IsSameVersion()
    {
        // Both must match: the lobby's version string against the running application's version
        // text, and its checksum against the local hash.
        return this.LobbyDescription.Version == Cyrotor.Unity.Framework.Application.Version.ToString() && this.LobbyDescription.Checksum == HashManager.GetCurrentHash();
    }

    private void OnClickLineCB(GameObject gameObject)
    {
        // Uses >= so a lobby at 4/4 is refused here and the parent never sees the click.
        if (this.LobbyDescription.NumberOfLobbyMembers >= this.LobbyDescription.MaximumNumberOfPlayers)
        {
            SingletonManager.Get<NotificationPanel>().EnqueueNotification("%FullLobby", NotificationType.Error);
            return;
        }

        this.Parent.OnClickLineCB(this);
    }
}
