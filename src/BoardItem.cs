using UnityEngine;

/*
 * An item lying on a board cell (star, coin or dynamite).
 */
public class BoardItem : MonoBehaviour
{
    // Slot in Grid's boardItems, which is also the pool the item goes back to.
    public int index;

    // The cell the item lies on.
    public int gridX, gridY;

    /// <summary>
    /// True when cell (x, y) is directly left, right, above or below the item's cell.
    /// </summary>
    public bool CheckPlayer(int x, int y)
    {
        return Mathf.Abs(x - gridX) + Mathf.Abs(y - gridY) == 1;
    }
}
