// Stand-in for iTween: MoveBy moves the object by "amount" (in its own axes) over "time" seconds, linearly, once or back and forth ("looptype" pingPong)
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear
	}

	public enum LoopType
	{
		pingPong
	}

	public static void MoveBy(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.StartCoroutine(tween.MoveBy((Vector3)args["amount"], (float)args["time"], args["looptype"] is LoopType.pingPong));
	}

	private IEnumerator MoveBy(Vector3 amount, float time, bool pingPong)
	{
		do
		{
			float elapsed = 0f;
			while (elapsed < time)
			{
				yield return null;
				float step = Mathf.Min(Time.deltaTime, time - elapsed);
				elapsed += step;
				this.transform.position += this.transform.rotation * (amount * (step / time));
			}
			amount = -amount;
		}
		while (pingPong);
	}
}
