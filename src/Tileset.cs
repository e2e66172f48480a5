/*
 * Tileset choices; Random is 0, hence the default, and None comes last.
 */
using System;
using Cyrotor;
using UnityEngine;

public enum Tileset
{
	Random,
	Sewer,
	Laboratory,
	Necro,
	Drakken,
    Ice,
    Jungle,
    None,
}
