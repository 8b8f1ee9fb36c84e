/*
 * Lays out one level of the play grid: it keeps every free cell in openMap, keyed as y * gridSizeX
 * + x, and turns grid nodes into coloured, unwalkable blocks. SetPlayerRandomPosition or
 * SetPlayerEnclosure rebuilds openMap with only the player's cell taken, walls the player in, and
 * then scatters random blocks until the set share of cells is filled. Because of that last step,
 * exitPt2 must be set first. Board items and enemies come from per-prefab ObjectPools, and
 * recycling one puts its cell back into openMap. IsGridFull later reads openMap to decide whether
 * any current piece can still be placed.
 */
using UnityEngine;
using System.Collections.Generic;
using Boss.Utils;

public class RandomGridPosition
{
    public int gridSizeX;
    public int gridSizeY;
    public int activeCoinIndex;
    public int enemyLimit;
    public int[] exitPt1;
    public int[] exitPt2;

    /// <summary>
    /// Share of all cells that PlaceRandomBlocks fills; SetRandomBlockLimit raises it on each call
    /// until it reaches 0.39.
    /// </summary>
    float randomBlockLimit = 0.12f;
    float randomBlockLimitMin;
    Vector3 vec;

    public List<GameObject> activeBoardItems;
    public List<GameObject> activeEnemies;
    public ObjectPool[] boardItemPools;
    public ObjectPool[] enemyPools;
    /// <summary>
    /// Free cells, keyed y * gridSizeX + x with the x and y kept alongside; PlacePlayer replaces it
    /// with a new map each time.
    /// </summary>
    public IndexedHashMap openMap;

    /// <summary>
    /// Free-cell count below which IsGridFull starts testing pieces: 65% of all cells, so 65 on a
    /// 10 x 10 grid.
    /// </summary>
    int gridThreshold;

    public RandomGridPosition(int _gridX, int _gridY, GameObject[] boardItems, GameObject[] enemies)
    {
        // gridSizeY is set first because SetGridX uses it to compute gridThreshold.
        gridSizeY = _gridY;

        SetGridX(_gridX);

        boardItemPools = new ObjectPool[boardItems.Length];
        enemyPools = new ObjectPool[enemies.Length];

        // Each pool is set up with Initiate(2, prefab).
        for (int i = 0; i < boardItems.Length; i++)
        {
            boardItemPools[i] = ObjectPool.Set(boardItems[i]);
            boardItemPools[i].Initiate(2, boardItems[i]);
        }

        for (int i = 0; i < enemies.Length; i++)
        {
            enemyPools[i] = ObjectPool.Set(enemies[i]);
            enemyPools[i].Initiate(2, enemies[i]);
        }

        activeBoardItems = new List<GameObject>(5);
        activeEnemies = new List<GameObject>(6);
    }

    public float RandomBlockLimit { get { return randomBlockLimit; } }

    public void SetGridX(int x)
    {
        gridSizeX = x;
        // Example: 10 x 10 gives round(100 - 35) = 65.
        gridThreshold = Mathf.RoundToInt(gridSizeX * gridSizeY - (gridSizeX * gridSizeY) * 0.35f);
    }

    public void RecycleActiveBoardItems()
    {
        if (activeBoardItems.Count > 0)
        {
            // Walks backwards because RecycleBoardItem removes each item from this same list.
            for (int i = activeBoardItems.Count - 1; i >= 0; i--)
            {
                RecycleBoardItem(activeBoardItems[i]);
            }

            activeBoardItems.Clear();
        }
    }

    public void RecycleBoardItem(GameObject go)
    {
        activeBoardItems.Remove(go);

        // BoardItem.index picks the pool the item belongs to, and its gridX and gridY give the
        // cell that becomes free again.
        boardItemPools[go.GetComponent<BoardItem>().index].Recycle(go);

        openMap.Add(go.GetComponent<BoardItem>().gridY * gridSizeX + go.GetComponent<BoardItem>().gridX,
                    go.GetComponent<BoardItem>().gridX,
                    go.GetComponent<BoardItem>().gridY);
    }

    public void RecycleActiveEnemies()
    {
        if (activeEnemies.Count > 0)
        {
            // A forward loop works here because the list is only cleared afterwards. Unlike
            // RecycleEnemy, this does not return the enemies' cells to openMap.
            for (int i = 0; i < activeEnemies.Count; i++)
            {
                enemyPools[activeEnemies[i].GetComponent<CharIndex>().index].Recycle(activeEnemies[i]);
            }

            activeEnemies.Clear();
        }
    }

    public void RecycleEnemy(GameObject go)
    {
        enemyPools[go.GetComponent<CharIndex>().index].Recycle(go);
        activeEnemies.Remove(go);

        // Subtracting CharDiffy undoes the offset that Grid.AddEnemy adds to the node position, so
        // the lookup finds the cell the enemy stands on.
        Node enemyNode = Grid.instance.NodeFromWorldPoint(go.transform.position - GameUtils.CharDiffy);

        openMap.Add(enemyNode.gridY * gridSizeX + enemyNode.gridX, enemyNode.gridX, enemyNode.gridY);
    }

    void PlaceRandomBlocks(int playerX, int playerY)
    {
        int yMin = 0;
        int yMax = 0;

        // Picks three rows around the exit row exitPt2[1]: the bottom three for the bottom row, the
        // top three for the top row, otherwise the exit row and one row either side. The loop below
        // covers these rows in the last three columns.
        if (exitPt2[1] == 0)
        {
            yMin = 0;
            yMax = 3;
        }
        else if (exitPt2[1] == gridSizeY - 1)
        {
            yMin = gridSizeY - 3;
            yMax = gridSizeY;
        }
        else
        {
            yMin = exitPt2[1] - 1;
            yMax = exitPt2[1] + 2;
        }

        for (int i = gridSizeX - 3; i < gridSizeX; i++)
        {
            for (int j = yMin; j < yMax; j++)
            {
                // The exit cell itself is always blocked; every other cell in this 3 x 3 patch has
                // a one-in-two chance.
                if (i == exitPt2[0] && j == exitPt2[1] || Random.Range(0, 2) % 2 == 0)
                {
                    ActivateBlock(i, j);
                }
            }
        }

        // Example: a 10 x 10 grid with randomBlockLimit 0.12 gives limit 12 and finalLimit 88, so
        // blocks are added until at most 88 cells are free. The enclosure and exit blocks already
        // placed count towards this.
        int limit = Mathf.RoundToInt(gridSizeX * gridSizeY * randomBlockLimit);
        int randomValX;
        int randomValY;
        int finalLimit = gridSizeX * gridSizeY - limit;

        // Keeps drawing random cells until enough hits land on free ones; the player's cell is
        // never blocked.
        while (openMap.Count() > finalLimit)
        {
            randomValX = Random.Range(0, gridSizeX);
            randomValY = Random.Range(0, gridSizeY);

            if (playerX == randomValX && playerY == randomValY)
            {
                continue;
            }
            else if (openMap.Contains(randomValY * gridSizeX + randomValX))
            {
                // Removing the cell here makes the count drop even when the node is already active
                // and ActivateBlock does nothing, so the loop still moves toward its end.
                openMap.Remove(randomValY * gridSizeX + randomValX);
                ActivateBlock(randomValX, randomValY);
            } 
        }
    }

    public Vector3 SetPlayerRandomPosition(int x, int y)
    {
        // The node's world position plus CharDiffy is where the player is drawn. The enclosure and
        // random blocks are built before this position is returned.
        vec = Grid.instance.nodeGrid[x, y].worldPosition + GameUtils.CharDiffy;

        SetPlayerEnclosure(x, y);

        return vec;
    }

    public void SetPlayerEnclosure(int xPos, int yPos)
    {
        PlacePlayer(xPos, yPos);

        // The enclosure covers the left half of the grid: a horizontal wall across columns 0 to
        // halfx - 1 and a vertical wall in column halfx - 2 or halfx - 1.
        int halfx = gridSizeX / 2;

        // Player in the top three rows: one block per column in row gridSizeY - 5 or gridSizeY -
        // 4, and a vertical wall from row gridSizeY - 5 up to the top edge.
        if (yPos >= gridSizeY - 3)
        {
            GenerateXBlocks(gridSizeY - 5, gridSizeY - 3, halfx);
            GenerateYBlocks(halfx - 2, halfx, gridSizeY - 5, gridSizeY);
        }
        else if (yPos < 3)
        {
            // Player in the bottom three rows: one block per column in row 3 or 4, and a vertical
            // wall over rows 0 to 3.
            GenerateXBlocks(3, 5, halfx);
            GenerateYBlocks(halfx - 2, halfx, 0, 4);
        }
        else
        {
            // Middle rows get a wall above (yPos + 1 or + 2) and a wall below (yPos - 3 or - 2),
            // joined by a vertical wall over rows yPos - 3 to yPos + 2. Example: 10 x 10 with yPos
            // 5 gives walls in rows 6–7 and 2–3 and a vertical wall in column 3 or 4.
            for (int i = 0; i < halfx; i++)
            {
                ActivateBlock(i, Random.Range(yPos + 1, yPos + 3));
                ActivateBlock(i, Random.Range(yPos - 3, yPos - 1));
            }

            for (int j = yPos + 3, i = yPos - 3; i < j; i++)
            {
                ActivateBlock(Random.Range(halfx - 2, halfx), i);
            }
        }

        PlaceRandomBlocks(xPos, yPos);
    }

    void PlacePlayer(int xPos, int yPos)
    {
        // Each call rebuilds openMap from scratch with every cell free except the player's.
        openMap = new IndexedHashMap(gridSizeX * gridSizeY);

        for (int x = 0; x < gridSizeX; x++)
        {
            for (int y = 0; y < gridSizeY; y++)
            {
                int combination = y * gridSizeX + x;

                openMap.Add(combination, x, y);
            }
        }

        openMap.Remove(yPos * gridSizeX + xPos);
    }

    void GenerateXBlocks(int bottomRangeY, int topRangeY, int halfX)
    {
        for (int i = 0; i < halfX; i++)
        {
            // Integer Random.Range excludes its upper bound, so each column gets one block in a
            // row from bottomRangeY to topRangeY - 1.
            ActivateBlock(i, Random.Range(bottomRangeY, topRangeY));
        }
    }

    void GenerateYBlocks(int bottomRangeX, int topRangeX, int yStart, int yEnd)
    {
        for (int i = yStart; i < yEnd; i++)
        {
            ActivateBlock(Random.Range(bottomRangeX, topRangeX), i);
        }
    }

    void ActivateBlock(int randomValX, int randomValY)
    {
        // Already-active nodes are skipped, so a cell is never counted twice in columnCount or
        // rowCount.
        if (!Grid.instance.nodeGrid[randomValX, randomValY].gameObj.activeInHierarchy)
        {
            // Random.Range(0, 3) yields 0, 1 or 2, one colour each.
            switch (Random.Range(0, 3))
            {
                case 0:
                    Grid.instance.nodeGrid[randomValX, randomValY].gameObj.GetComponent<SpriteRenderer>().color = Colour.blue;
                    break;
                case 1:
                    Grid.instance.nodeGrid[randomValX, randomValY].gameObj.GetComponent<SpriteRenderer>().color = Colour.red;
                    break;
                case 2:
                    Grid.instance.nodeGrid[randomValX, randomValY].gameObj.GetComponent<SpriteRenderer>().color = Colour.yellow;
                    break;
            }

            Grid.instance.nodeGrid[randomValX, randomValY].gameObj.SetActive(true);
            Grid.instance.nodeGrid[randomValX, randomValY].walkable = false;

            Grid.instance.columnCount[randomValX]++;
            Grid.instance.rowCount[randomValY]++;

            // Takes the cell out of openMap so that later placement and IsGridFull treat it as
            // filled.
            openMap.Remove(randomValY * gridSizeX + randomValX);
        }
    }

    public void GenerateTutorialBlocks(int xPos, int yPos)
    {
        PlacePlayer(xPos, yPos);

        // Fixed layout read as (x, y) pairs, 11 blocks in all.
        int[] values = new int[22] {  0, 2,
                                      1, 2,
                                      2, 1,
                                      3, 1,
                                      4, 0,
                                      5, 2,
                                      6, 2,
                                      7, 2,
                                      8, 2,
                                      9, 2,
                                     9, 1 };

        for (int i = 0; i < values.Length; i +=2)
        {
            ActivateBlock(values[i], values[i + 1]);
        }
    }

    public void SetRandomBlockLimit()
    {
        // Enemy count by level: none up to level 5, two for 6–10, three for 11–15, four for 16–20,
        // five beyond that. The board is laid out before the level counter moves on, so it is for
        // the next level (at the start, level 2 stands for level 1: neither has enemies).
        int level = UIController.instance.Level + 1;

        if (level <= 5)
        {
            enemyLimit = 0;
        }
        else if (level <= 10 && level > 5)
        {
            enemyLimit = 2;
        }
        else if (level <= 15 && level > 10)
        {
            enemyLimit = 3;
        }
        else if (level <= 20 && level > 15)
        {
            enemyLimit = 4;
        }
        else
        {
            enemyLimit = 5;
        }

        // Starting at 0.12, each call adds 0.02 while the value is below 0.39; once it is at or
        // above 0.39, the call sets it to 0.39.
        if (randomBlockLimit < 0.39f)
        {
            randomBlockLimit += 0.02f;
        }
        else
        {
            randomBlockLimit = 0.39f;
        }
    }

    /// <summary>
    /// Spreads an exit coordinate over three neighbouring cells inside the grid. A last index gives
    /// one of the last three cells, 0 gives 0 to 2, and anything else gives val - 1 to val + 1 (4
    /// gives 3, 4 or 5). The gridSizeX test runs first, so when both sizes are equal it decides for
    /// both.
    /// </summary>
    int RandomizeExitTile(int val)
    {
        if (val == gridSizeX - 1)
        {
            return Random.Range(gridSizeX - 3, gridSizeX);
        }
        else if (val == gridSizeY - 1)
        {
            return Random.Range(gridSizeY - 3, gridSizeY);
        }
        else if (val == 0)
        {
            return Random.Range(0, 3);
        }
		else
        {
            return Random.Range(val - 1, val + 2);
        }
    }

    public bool IsGridFull()
    {
        // With dynamite in stock, or with at least gridThreshold free cells, the grid is never
        // reported full.
        if (UIController.instance.DynamiteCount == 0)
        {
            if (openMap.Count() < gridThreshold)
            {
                // For each current piece, tries every free cell as an anchor. The piece fits if
                // each of its offsets lands on a free cell within columns 0 to gridSizeX - 1 and
                // rows 0 to gridSizeY - 1.
                foreach (GameObject go in MoveItem.instance.currentGameObjs.Values)
                {
                    int[] posArray = go.GetComponent<BlockMetadata>().positions;
                    int count = 0;
                    // positions holds x, y offset pairs, so half its length is the number of cells
                    // the piece needs.
                    int comparison = posArray.Length / 2;

                    for (int blockX = 0; blockX < openMap.listX.Count; blockX++)
                    {
                        for (int arrayIndex = 0; arrayIndex < posArray.Length; arrayIndex += 2)
                        {
                            if (openMap.listX[blockX] + posArray[arrayIndex] < 0 ||
                                openMap.listX[blockX] + posArray[arrayIndex] > gridSizeX - 1 ||
                                openMap.listY[blockX] + posArray[arrayIndex + 1] < 0 ||
                                openMap.listY[blockX] + posArray[arrayIndex + 1] > gridSizeY - 1)
                            {
                                // Leaving early keeps count below comparison, so this anchor is
                                // rejected.
                                break;
                            }

                            int key = (openMap.listY[blockX] + posArray[arrayIndex + 1]) * gridSizeX + (openMap.listX[blockX] + posArray[arrayIndex]);

                            if (openMap.Contains(key))
                            {
                                count++;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // One fitting anchor for any piece is enough to say the grid is not full.
                        if (count == comparison)
                        {
                            return false;
                        }

                        count = 0;
                    }
                }

                // No current piece fits anywhere.
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public int[] GenerateExitPosition(int startNumber)
    {
        int[] exitPt;

        // startNumber selects the side: 0–2 right, 3 bottom, 4 bottom or left, 5 left, 6 top or
        // left, 7 top; any other value returns null. Random.Range(0, 2) gives 0 or 1, and
        // GetRandomPos takes pos1 only on 1.
        switch (startNumber)
        {
            case 0:
                exitPt = GetRandomPos(1, ExitPosition.Right, ExitPosition.Right);
                break;
            case 1:
                exitPt = GetRandomPos(1, ExitPosition.Right, ExitPosition.Right);
                break;
            case 2:
                exitPt = GetRandomPos(1, ExitPosition.Right, ExitPosition.Right);
                break;
            case 3:
                exitPt = GetRandomPos(1, ExitPosition.Bottom, ExitPosition.Bottom);
                break;
            case 4:
                exitPt = GetRandomPos(Random.Range(0, 2), ExitPosition.Bottom, ExitPosition.Left);
                break;
            case 5:
                exitPt = GetRandomPos(1, ExitPosition.Left, ExitPosition.Left);
                break;
            case 6:
                exitPt = GetRandomPos(Random.Range(0, 2), ExitPosition.Top, ExitPosition.Left);
                break;
            case 7:
                exitPt = GetRandomPos(1, ExitPosition.Top, ExitPosition.Top);
                break;
            default:
                return null;
        }

        // Only the second coordinate is spread by RandomizeExitTile; the first keeps the value
        // from GetExitPt.
        exitPt[1] = RandomizeExitTile(exitPt[1]);
        return exitPt;
    }

    int[] GetExitPt(ExitPosition val)
    {
        switch (val)
        {
            case ExitPosition.Left:
                // The chosen edge fixes one coordinate, and GetNodeVal picks the other from start,
                // middle or end, always scaled by gridSizeY.
                return new int[] { 0, GetNodeVal(Random.Range(0, 3), gridSizeY) };
            case ExitPosition.Top:
                return new int[] { GetNodeVal(Random.Range(0, 3), gridSizeY), gridSizeY - 1 };
            case ExitPosition.Right:
                return new int[] { gridSizeX - 1, GetNodeVal(Random.Range(0, 3), gridSizeY) };
            case ExitPosition.Bottom:
                return new int[] { GetNodeVal(Random.Range(0, 3), gridSizeY), 0 };
        }
        return null;
    }

    int GetNodeVal(int val, int max)
    {
        int value = 0;

        switch (val)
        {
            case 0:
                value = 0;
                break;
            case 1:
                // Example: max 10 gives 0, 4 or 9.
                value = max / 2 - 1;
                break;
            case 2:
                value = max - 1;
                break;
        }

        return value;
    }

    int[] GetRandomPos(int val, ExitPosition pos1, ExitPosition pos2)
    {
        if (val == 1)
        {
            return GetExitPt(pos1);
        }
        else
        {
            return GetExitPt(pos2);
        }
    }
}
