// Stand-in for the Google Analytics plugin's component: it starts nothing, analytics being disabled
using UnityEngine;

public class Analytics : MonoBehaviour
{
	public string appVersion;

	protected virtual void Awake()
	{
	}
}
