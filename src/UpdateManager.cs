/*
 * Per-frame driver that calls GenerateUpdate on each registered generator, in registration order;
 * a generator added twice is updated twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateManager : MonoBehaviour
{
	public void RegisterUpdateGenerator(UpdateGenerator updateGenerator)
	{
		this.updateGenerators.Add(updateGenerator);
	}

	public void UnregisterUpdateGenerator(UpdateGenerator updateGenerator)
	{
		this.updateGenerators.Remove(updateGenerator);
	}

	private void Update()
	{
		int count = this.updateGenerators.Count;
		for (int i = 0; i < count; i++)
		{
			UpdateGenerator updateGenerator = this.updateGenerators[i];
			updateGenerator.GenerateUpdate();
		}
	}

	private List<UpdateGenerator> updateGenerators = new List<UpdateGenerator>();
}
