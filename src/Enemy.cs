/*
 * Moves an enemy around the grid by requesting paths to random nodes after random delays. It uses
 * Unit's base hooks for pathfinding setup, waypoint changes, facing animations and path
 * completion. While moving, it shrinks the collider and marks its node in the grid's open map, and
 * it undoes both on stopping. When the grid raises OnLevelComplete, its coroutines stop and it
 * goes idle.
 */
using System;
using UnityEngine;

public class Enemy : Unit
{
    Animator anim;

    Node node;

    CircleCollider2D cc;

    /// <summary>
    /// The collider's move offset and radius are used while walking; the Orig values are read from
    /// the component on enable and restored afterward.
    /// </summary>
    private Vector2 ccOffsetOrig, ccOffsetMove = new Vector2(0, -.15f);

    private float ccRadiusOrig, ccRadiusMove;

    private float xMin, xMax;
    private Vector3 currentVec, startVec, endVec;

    /// <summary>
    /// Retry counter: each scheduled attempt adds one and each finished path subtracts one, so only
    /// failures add up toward the limit of 5.
    /// </summary>
    int pathAttempts;

    void OnEnable()
    {
        SetUnitSort();

        pathAttempts = 0;

        speed = .6f;

        anim = GetComponent<Animator>();

        cc = GetComponent<CircleCollider2D>();

        ccOffsetOrig = cc.offset;
        ccRadiusOrig = cc.radius;

        ccRadiusMove = .28f;

        startVec = Grid.instance.nodeGrid[6, 0].worldPosition;

        endVec = Grid.instance.nodeGrid[9, 6].worldPosition;

        // OnDisable removes a new delegate for the same method, which matches this one because
        // delegate equality compares target and method.
        Grid.instance.OnLevelComplete += new Grid.LevelStatus(HaltCoroutine);

        FindNewPath();
    }

    void OnDisable()
    {
        CollState(ccOffsetOrig, ccRadiusOrig);

        Grid.instance.OnLevelComplete -= new Grid.LevelStatus(HaltCoroutine);
    }

    private void HaltCoroutine()
    {
        StopAllCoroutines();

        anim.SetTrigger("idle");
    }

    void FindNewPath()
    {        
        // The integer overload of Random.Range gives a delay of 3 to 7 whole seconds.
        StartCoroutine(GameUtils.ExecuteAfterDelay(UnityEngine.Random.Range(3, 8), () =>
        {
            pathAttempts++;

            node = Grid.instance.NodeFromWorldPoint(transform.position - charDiffy);

            if (node != null)
            {
                // Snaps the enemy onto its node's centre, raised by charDiffy, before asking for a
                // path.
                transform.position = node.worldPosition + charDiffy;

                node = Grid.instance.GetRandomNode();

                continueLerp = true;

                PathRequestManager.RequestPath(transform.position, node.worldPosition, OnPathFound, PathFailure);
            }
        }));
    }

    void PathFailure()
    {
        CollState(ccOffsetOrig, ccRadiusOrig);

        // After five attempts that all fail, the enemy stops all its coroutines and stays where it
        // is.
        if (pathAttempts < 5)
        {
            FindNewPath();
        }
        else
        {
            StopAllCoroutines();
        }
    }

    protected override void PathfindingPrep()
    {
        node = Grid.instance.NodeFromWorldPoint(transform.position - charDiffy);

        // Marks the start node in the grid's open map for the duration of the move.
        Grid.instance.AddToOpenMap(node.gridX, node.gridY);

        CollState(ccOffsetMove, ccRadiusMove);
    }

    protected override void AfterWayptChange(ref Node waypointNode)
    {
        // A waypoint that became blocked ends this move: the collider is restored, the open-map
        // mark is removed, lerping stops, and a new path is scheduled.
        if(!waypointNode.walkable)
        {
            CollState(ccOffsetOrig, ccRadiusOrig);

            node = Grid.instance.NodeFromWorldPoint(transform.position - charDiffy);

            Grid.instance.RemoveFromOpenMap(node.gridX, node.gridY);

            continueLerp = false;

            anim.SetTrigger("idle");

            FindNewPath();
        }

        // Runs even when the move was cancelled, so sorting still matches the waypoint row.
        SetSort(ref waypointNode);
    }

    protected override void FrontAnim()
    {
        anim.SetTrigger("front");
    }

    protected override void BackAnim()
    {
        anim.SetTrigger("back");
    }

    protected override void SideAnim()
    {
        anim.SetTrigger("side");
    }

    protected override void FinishedPath()
    {
        CollState(ccOffsetOrig, ccRadiusOrig);

        node = Grid.instance.NodeFromWorldPoint(transform.position - charDiffy);

        Grid.instance.RemoveFromOpenMap(node.gridX, node.gridY);

        anim.SetTrigger("idle");

        // Cancels out the increment from this attempt, so successful walks never use up the retry
        // budget.
        pathAttempts--;

        FindNewPath();
    }

    void CollState(Vector2 offset, float rad)
    {
        cc.offset = offset;
        cc.radius = rad;
    }
}
