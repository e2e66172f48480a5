using UnityEngine;

public struct Int2Position
{
	public int x;

	public int y;

	public static explicit operator Vector3(Int2Position position)
	{
		return new Vector3(position.x, 0f, position.y);
	}

	public static explicit operator Int2Position(Vector3 position)
	{
		Int2Position result;
		result.x = position.x.RoundHalfAwayFromZeroToInt();
		result.y = position.z.RoundHalfAwayFromZeroToInt();
		return result;
	}

	public override string ToString()
	{
		return ((Vector3)this).ToString();
	}
}
