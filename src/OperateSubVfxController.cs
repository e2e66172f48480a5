/*
 * Adds no members of its own; all behavior comes from SubVfxController.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class OperateSubVfxController : SubVfxController
{
}
