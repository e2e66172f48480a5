/*
 * Xbox variant of MoviePanel that adds no members of its own.
 */
using UnityEngine;

public class XboxMoviePanel : MoviePanel
{
}
