/*
 * Grid cell holding walkability, world position, coordinates, path costs, parent link and heap
 * index; its constructor shows the cell's object only when unwalkable.
 */
using System;
using UnityEngine;

public class Node : IHeapItem<Node>, IComparable<Node>
{
  public bool walkable;
  public Vector3 worldPosition;
  public int gridX;
  public int gridY;
  public int gCost;
  public int hCost;
  public Node parent;
  public GameObject gameObj, flatTile;
  private int heapIndex;

  public Node(bool _walkable, Vector3 _worldPos, int _gridX, int _gridY, GameObject go, GameObject _flatTile)
  {
    walkable = _walkable;
    worldPosition = _worldPos;
    gridX = _gridX;
    gridY = _gridY;
    gameObj = go;
    flatTile = _flatTile;

    if (walkable) {
      gameObj.SetActive(false);
    }
    else {
      gameObj.SetActive(true);
    }
  }

  public int fCost
  {
    get {
      return gCost + hCost;
    }
  }

  public int HeapIndex
  {
    get {
      return heapIndex;
    }
    set {
      heapIndex = value;
    }
  }

  /// <summary>
  /// Reversed comparison so lower fCost, then lower hCost, ranks higher: fCost 10 beats 14, and at
  /// equal fCost hCost 3 beats 5.
  /// </summary>
  public int CompareTo(Node nodeToCompare)
  {
    int compare = fCost.CompareTo(nodeToCompare.fCost);
    if (compare == 0) {
      compare = hCost.CompareTo(nodeToCompare.hCost);
    }
    return -compare;
  }
}
