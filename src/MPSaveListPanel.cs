/*
 * On show, fills a table with one row per multiplayer save from the user profile: the height is
 * reset, rows are reserved from the prefab, each row is set up by RefreshLine, then the rows are
 * arranged and the scroll view recomputed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MPSaveListPanel : PopupMenuPanel
{
	[SerializeField]
	private Transform linePrefab = null;

	[SerializeField]
	AgeTransform table = null;

	[SerializeField]
	AgeControlScrollView scrollView = null;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		List<SaveInfo> scenarioSaveInfoKeys = UserProfile.Data.GetMPSaveKeys();

		this.table.Height = 0;
		// Reserves as many rows as there are saves, using the prefab and the name "Item".
		this.table.ReserveChildren(scenarioSaveInfoKeys.Count, this.linePrefab, "Item");
		this.table.RefreshChildrenIList(scenarioSaveInfoKeys, RefreshLine);
		this.table.ArrangeChildren();

		scrollView.OnPositionRecomputed();
	}

	void RefreshLine(AgeTransform tableItem, SaveInfo data, int index)
	{
		// Each row component receives its SaveInfo through Init.
		MPSaveLine line = tableItem.GetComponent<MPSaveLine>();
		line.Init(data);
	}

	void OnCancelButtonClick()
	{
		this.Hide();
	}
}
