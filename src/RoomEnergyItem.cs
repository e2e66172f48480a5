/*
 * Shows a room's power state by swapping alpha between a powered image and an unpowered image.
 */
using UnityEngine;


public class RoomEnergyItem : MonoBehaviour
{
	
	
	[SerializeField]
	private AgeTransform unpoweredImage;
	
	
	[SerializeField]
	private AgeTransform poweredImage;
	
	
	public void SetState(bool on)
	{
		// Exactly one image is opaque: on gives powered 1 and unpowered 0, and off gives the
		// reverse.
		this.poweredImage.Alpha = (float)((!on) ? 0 : 1);
		this.unpoweredImage.Alpha = (float)((!on) ? 1 : 0);
	}
}
