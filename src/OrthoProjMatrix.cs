/*
 * Replaces the attached camera's projection every frame with an orthographic box that is
 * orthographicSize high on each side of centre, widened by the screen aspect, between near and
 * far.
 */
using UnityEngine;

public class OrthoProjMatrix : MonoBehaviour
{
    private Camera cam;
    [SerializeField]
    private float near = 0.3f;

    [SerializeField]
    private float far = 1000f;

    [SerializeField]
    private float orthographicSize = 50f;

    private void Awake()
    {
        this.cam = this.GetComponent<Camera>();
    }

    //http://answers.unity3d.com/questions/383804/calculate-3d-position-of-mouse-cursor.html
    //http://forum.unity3d.com/threads/cameras-with-a-shared-origin.163912/
    private void Update()
    {
        // At 1920x1080 with size 50 the box spans ±88.9 by ±50, and a window resize takes effect
        // on the next frame.
        float aspect = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
        this.cam.projectionMatrix = Matrix4x4.Ortho(-this.orthographicSize * aspect, this.orthographicSize * aspect, -this.orthographicSize, this.orthographicSize, this.near, this.far);
    }
}
