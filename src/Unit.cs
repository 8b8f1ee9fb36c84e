/*
 * Moves a character along a grid path and keeps its sprites layered by grid row. A pathfinder
 * hands a stack of waypoints to OnPathFound, which restarts the FollowPath coroutine. FollowPath
 * moves along one axis per waypoint, picks facing and animation through Lerper, and calls the
 * abstract hooks that derived classes supply before, between and after waypoints. Sorting combines
 * a per-row sorting layer with a per-unit band of sorting orders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 *   Abstract base class for character control of player and enemies.
 */

public abstract class Unit : MonoBehaviour
{

    [SerializeField] protected Vector3 rightScale;
    [SerializeField] protected Vector3 leftScale;
    public static string[] sortingLayers;

    protected Stack<Vector3> path;
    protected SpriteRenderer[] srs;
    protected Vector3 currentWaypoint;
    /// <summary>
    /// World units per second of scaled time, used for moves on both axes.
    /// </summary>
    protected float speed = 0.6f;

    protected int[] originalSortOrder;

    protected Vector3 charDiffy = GameUtils.CharDiffy;
    protected bool continueLerp;

    protected abstract void AfterWayptChange(ref Node node);
    protected abstract void PathfindingPrep();

    protected abstract void FrontAnim();
    protected abstract void BackAnim();
    protected abstract void SideAnim();
    protected abstract void FinishedPath();

    protected int previousY;
    #region Initializers

    private void Awake()
    {
        AwakeCall();
    }

    protected virtual void AwakeCall()
    {
        // Gets desired objects
        srs = transform.GetComponentsInChildren<SpriteRenderer>();

        // So that the 3 sprites render in proper order.
        originalSortOrder = new int[srs.Length - 1];
        // Sized one less than the renderer count, so the last renderer found keeps its own sort
        // settings and SetSortNoDelay never changes it; a unit with no SpriteRenderer fails here
        // with a negative array size.
        for (int i = 0; i < originalSortOrder.Length; i++)
        {
            originalSortOrder[i] = srs[i].sortingOrder;
        }
    }

    #endregion

    #region Sprite Sorting
    protected void SetUnitSort()
    {
        // Each call takes the next value of a counter shared by all units, starting at 1.
        unitSortID = ++unitCount;
    }

    protected int unitSortID;
    /// <summary>
    /// Each unit gets a band of five orders: order = 5 * unitSortID + original order. Example: ID 3
    /// with original order 2 gives 17; the bands stay apart while original orders are 0 to 4.
    /// </summary>
    private int unitSortFactor = 5;
    private static int unitCount;

    public void SetSortNoDelay(int yVal)
    {
        for (int i = 0; i < originalSortOrder.Length; i++)
        {
            // The row picks a layer counted from index 9 downward: gridY 2 uses sortingLayers[7],
            // so yVal must be 0 to 9 and the array must hold at least ten names.
            srs[i].sortingLayerName = sortingLayers[9 - yVal];
            srs[i].sortingOrder = unitSortFactor * unitSortID + originalSortOrder[i];
        }
    }

    #endregion

    #region Path Lerp

    public void OnPathFound(Stack<Vector3> newPath, bool pathSuccessful)
    {
        path = newPath;

        // StopCoroutine with a name only stops coroutines started with that name, so both calls
        // use the string form; a new path always replaces the one being followed.
        StopCoroutine("FollowPath");
        StartCoroutine("FollowPath");
    }

    private IEnumerator FollowPath()
    {
        // An empty path waits one frame and ends without calling any hook.
        if (path.Count == 0)
        {
            yield return null;
            yield break;
        }

        // PathfindingPrep runs before the first pop; the loop below runs only while continueLerp
        // is true, and nothing in this class sets it.
        PathfindingPrep();

        currentWaypoint = path.Pop();


        Vector3 playerPos = transform.position;
        bool startLerp = true;
        bool lerpX = false;
        bool lerpY = false;

        while (continueLerp)
        {
            if (startLerp)
            {
                // On the first step, the sort row is read from the unit's own position and changed
                // only if the first waypoint's node lies on another row; both positions are offset
                // by charDiffy before the lookup.
                Node node = Grid.instance.NodeFromWorldPoint(currentWaypoint - charDiffy);
                previousY = Grid.instance.NodeFromWorldPoint(playerPos - charDiffy).gridY;
                SetSort(ref node);

                Lerper(ref currentWaypoint, ref lerpX, ref lerpY);
                startLerp = false;
            }

            if (lerpX)
            {
                XLerp(ref playerPos, ref currentWaypoint);

                // Arrival is tested on the real transform; MoveTowards lands exactly on the
                // target, so the test passes on the frame the unit arrives.
                if (Mathf.Approximately(transform.position.x, currentWaypoint.x))
                {

                    if (path.Count <= 0)
                    {
                        FinishedPath();
                        yield break;
                    }

                    currentWaypoint = path.Pop();
                    Node node = Grid.instance.NodeFromWorldPoint(currentWaypoint - charDiffy);
                    // The hook sees the next waypoint's node before any movement toward it. If it
                    // clears continueLerp, the axis is not chosen again and the loop exits at its
                    // next check.
                    AfterWayptChange(ref node);

                    if (continueLerp)
                    {
                        Lerper(ref currentWaypoint, ref lerpX, ref lerpY);
                    }
                }
            }
            else if (lerpY)
            {
                YLerp(ref playerPos, ref currentWaypoint);

                if (Mathf.Approximately(transform.position.y, currentWaypoint.y))
                {

                    if (path.Count <= 0)
                    {

                        FinishedPath();
                        yield break;
                    }

                    currentWaypoint = path.Pop();
                    Node node = Grid.instance.NodeFromWorldPoint(currentWaypoint - charDiffy);
                    AfterWayptChange(ref node);

                    if (continueLerp)
                    {
                        Lerper(ref currentWaypoint, ref lerpX, ref lerpY);
                    }
                }
            }
            yield return null;
        }
    }

    protected void SetSort(ref Node waypointNode)
    {
        // Sorting changes only when the row differs from previousY, which is then updated.
        if (waypointNode.gridY != previousY)
        {
            SetSortNoDelay(waypointNode.gridY);
            previousY = waypointNode.gridY;
        }
    }

    private void Lerper(ref Vector3 currentWaypoint, ref bool lerpX, ref bool lerpY)
    {
        // A vertical offset takes priority: any row difference moves along y, with BackAnim going
        // up and FrontAnim going down. Only on the same row does x decide the facing through
        // leftScale or rightScale. A waypoint equal to the current position changes nothing, so
        // the previous axis flags stay.
        bool onRow = Mathf.Approximately(currentWaypoint.y, transform.position.y);
        if (!onRow && currentWaypoint.y > transform.position.y)
        {
            BackAnim();

            lerpY = true;
            lerpX = false;
        }
        else if (!onRow && currentWaypoint.y < transform.position.y)
        {
            FrontAnim();

            lerpY = true;
            lerpX = false;
        }
        else if (currentWaypoint.x < transform.position.x)
        {
            transform.localScale = leftScale;
            SideAnim();

            lerpY = false;
            lerpX = true;
        }
        else if (currentWaypoint.x > transform.position.x)
        {
            transform.localScale = rightScale;
            SideAnim();

            lerpY = false;
            lerpX = true;
        }
    }

    private void YLerp(ref Vector3 playerPos, ref Vector3 currentWaypoint)
    {
        // Moves playerPos, the coroutine's own copy, and writes it back, so z is forced to 1 and
        // any other change to transform.position during the path is overwritten.
        playerPos.Set(playerPos.x, Mathf.MoveTowards(playerPos.y, currentWaypoint.y, speed * Time.deltaTime), 1);
        transform.position = playerPos;
    }

    private void XLerp(ref Vector3 playerPos, ref Vector3 currentWaypoint)
    {
        playerPos.Set(Mathf.MoveTowards(playerPos.x, currentWaypoint.x, speed * Time.deltaTime), playerPos.y, 1);
        transform.position = playerPos;
    }

        #endregion

}
