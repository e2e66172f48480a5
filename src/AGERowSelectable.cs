/*
 * A selectable that carries a settable Row and Index; the scrollable table helper reads Row.
 */
using System;

public class AGERowSelectable : AGESelectable
{
	public int Row { get; set; }

	public int Index { get; set; }
}
