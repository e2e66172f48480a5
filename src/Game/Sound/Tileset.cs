using System;
using Cyrotor;
using UnityEngine;
using Cyrotor.Xml;

public enum Tileset
{
	Random,
	Sewer,
	Laboratory,
	Necro,
	Drakken,
    Ice,
    Jungle,
}
