/*
 * Holds back the normal bootstrap until a startup movie has finished: it starts the video on the
 * movie panel, waits frame by frame for the completion callback, then runs the base Start
 * coroutine.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class XboxVideoBootstrapper : Bootstrapper
{
	protected override IEnumerator Start()
	{
		SingletonManager.Get<XboxMoviePanel>(true).StartVideo(this.VideoFilePath, new MoviePanel.OnVideoCompleteDlg(this.OnMovieComplete));
		while (!this.isMovieCompleted)
		{
			yield return null;
		}
		yield return base.StartCoroutine(base.Start());
		yield break;
	}

	private void OnMovieComplete()
	{
		this.isMovieCompleted = true;
	}

	public string VideoFilePath;

	private bool isMovieCompleted;
}
