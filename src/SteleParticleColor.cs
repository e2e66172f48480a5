/*
 * Holds a serialized color and a bonus flag that defaults to true.
 */
using UnityEngine;

public class SteleParticleColor : MonoBehaviour {

    #region Exposed

    public Color32 basicColor;

    public bool bonus = true;    

    #endregion

}
