/*
 * Holds one integer index on a GameObject for other code to read.
 */
using UnityEngine;

public class CharIndex : MonoBehaviour
{
    public int index;
}
