using UnityEngine;

/*
 * Shape data for one block piece, set on the piece's prefab.
 */
public class BlockMetadata : MonoBehaviour
{
    // Cell offsets from the anchor cell, in (x, y) pairs.
    public int[] positions;

    // The anchor's offset from the piece's middle, in cells. MoveItem shifts the piece by these so
    // that its middle sits on the pad slot or under the finger.
    public float xCenter, yCenter;

    public float shadowOffset;

    // The piece's slot in MoveItem.blocks.
    public int index;

    // The slot in MoveItem.blocks of the same piece turned a quarter.
    public int nextIndex;
}
