using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * A* search over Grid.instance when PathRequestManager asks. Neighbours are the four cells left,
 * right, above and below, so distances are Manhattan, 10 per step. The result is handed back on the
 * next frame, after the caller has finished its own move: a stack of character positions with the
 * first step on top.
 */
public class Pathfinding : MonoBehaviour
{
    PathRequestManager requestManager;

    void Awake()
    {
        requestManager = GetComponent<PathRequestManager>();
    }

    /// <summary>
    /// startPos is a character position, targetPos a node position.
    /// </summary>
    public void StartFindPath(Vector3 startPos, Vector3 targetPos)
    {
        StartCoroutine(FindPath(startPos, targetPos));
    }

    IEnumerator FindPath(Vector3 startPos, Vector3 targetPos)
    {
        Node startNode = Grid.instance.NodeFromWorldPoint(startPos - GameUtils.CharDiffy);
        Node targetNode = Grid.instance.NodeFromWorldPoint(targetPos);
        bool pathSuccess = false;

        if (startNode != null && targetNode != null && targetNode.walkable)
        {
            Heap<Node> openSet = new Heap<Node>(Grid.instance.MaxSize);
            HashSet<Node> closedSet = new HashSet<Node>();

            startNode.gCost = 0;
            startNode.hCost = GetDistance(startNode, targetNode);
            startNode.parent = null;
            openSet.Add(startNode);

            while (openSet.Count > 0)
            {
                Node currentNode = openSet.RemoveFirst();
                closedSet.Add(currentNode);

                if (currentNode == targetNode)
                {
                    pathSuccess = true;
                    break;
                }

                foreach (Node neighbour in Grid.instance.GetNeighbours(currentNode))
                {
                    if (!neighbour.walkable || closedSet.Contains(neighbour))
                    {
                        continue;
                    }

                    int newCost = currentNode.gCost + GetDistance(currentNode, neighbour);
                    bool inOpenSet = openSet.Contains(neighbour);

                    if (newCost < neighbour.gCost || !inOpenSet)
                    {
                        neighbour.gCost = newCost;
                        neighbour.hCost = GetDistance(neighbour, targetNode);
                        neighbour.parent = currentNode;

                        if (!inOpenSet)
                        {
                            openSet.Add(neighbour);
                        }
                        else
                        {
                            openSet.UpdateItem(neighbour);
                        }
                    }
                }
            }
        }

        yield return null;

        if (pathSuccess)
        {
            requestManager.ProcessingPathSuccess(RetracePath(startNode, targetNode), true);
        }
        else
        {
            requestManager.ProcessingPathFailure();
        }
    }

    Stack<Vector3> RetracePath(Node startNode, Node endNode)
    {
        // Walks back from the end, so the last push, the step after the start, ends up on top.
        Stack<Vector3> path = new Stack<Vector3>();
        Node currentNode = endNode;

        while (currentNode != startNode)
        {
            path.Push(currentNode.worldPosition + GameUtils.CharDiffy);
            currentNode = currentNode.parent;
        }

        return path;
    }

    int GetDistance(Node nodeA, Node nodeB)
    {
        return 10 * (Mathf.Abs(nodeA.gridX - nodeB.gridX) + Mathf.Abs(nodeA.gridY - nodeB.gridY));
    }
}
