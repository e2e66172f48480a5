/*
 * One row of the multiplayer save list: Init stores the save and shows its name, and a click hides
 * the list and starts that save with its key and player count.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

public class MPSaveLine : MonoBehaviour
{
	[SerializeField]
	AgePrimitiveLabel label = null;
	
	private SaveInfo data = null;

	public void Init(SaveInfo data)
	{
		this.data = data;
		this.label.Text = data.GetMPSaveName();
	}

	void OnClick()
	{
		SingletonManager.Get<MPSaveListPanel>().Hide();
		Services.GetService<IGameControlService>().StartSavedMultiplayerGame(this.data.Key, this.data.PlayerIDs.Length);
	}
}
