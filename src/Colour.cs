/*
 * Shared red, yellow and blue colours, with channels in the 0 to 1 range.
 */
using UnityEngine;

public static class Colour
{
	public static Color red	  = new Color(.91f, 0f, 0f);
    public static Color yellow = new Color(1f, .8f, 0f);
	public static Color blue = new Color(.12f, .65f, .88f);	
}
