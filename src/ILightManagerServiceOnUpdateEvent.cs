/*
 * Update callback added to the light manager; it gets a camera and min and max bounding-box
 * corners.
 */
using UnityEngine;

public delegate void ILightManagerServiceOnUpdateEvent(Camera camera, Vector3 minBBox, Vector3 maxBBox);
