/*
 * Checks the game's rules with xunit facts. The first two build a free-cell map and a board item
 * by hand. The rest start the game through Play's Start, shape the board with helpers such as
 * ClearBoard, FillBoard and ActivateBlock, and drive it with host commands or Engine.Step. Each
 * then asserts on cells, paths, pools or the reports sent at game over.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static Play;

// The rules the jobs rest on.
public class RulesTests
{
    [Fact]
    public void TheFreeCellMapKeepsItsListsMatchedToItsKeys()
    {
        var map = new IndexedHashMap(100);
        map.Add(15, 5, 1);
        map.Add(42, 2, 4);
        // The repeated add and the double and absent removals must leave exactly two keys.
        map.Add(15, 5, 1);
        map.Add(99, 9, 9);
        map.Remove(15);
        map.Remove(15);
        map.Remove(7);

        Assert.Equal(2, map.Count());
        Assert.False(map.Contains(15));
        // Each key is rebuilt as listY * 10 + listX, so 42 needs listY 4 and listX 2 at the same
        // index; the parallel lists must stay matched to the keys after removals.
        Assert.Equal(new[] { 42, 99 }, Enumerable.Range(0, map.listX.Count).Select(i => map.listY[i] * 10 + map.listX[i]).OrderBy(k => k));
        // GetRandom returns a pair ordered x then y, so the key is rebuilt as picked[1] * 10 +
        // picked[0].
        int[] picked = map.GetRandom();
        Assert.True(map.Contains(picked[1] * 10 + picked[0]));
    }

    [Fact]
    public void AnItemIsWithinReachFromItsFourSidesOnly()
    {
        BoardItem item = new GameObject("item").AddComponent<BoardItem>();
        item.gridX = 4;
        item.gridY = 4;

        // Only the four cells one step away on a side of (4, 4) count; a diagonal, the item's own
        // cell and a cell two steps off do not.
        Assert.True(item.CheckPlayer(3, 4) && item.CheckPlayer(5, 4) && item.CheckPlayer(4, 3) && item.CheckPlayer(4, 5));
        Assert.False(item.CheckPlayer(5, 5) || item.CheckPlayer(4, 4) || item.CheckPlayer(6, 4));
    }

    [Fact]
    public void PathsTakeTheShortestWayAroundBlocksAndFailOnAnEnclosedCell()
    {
        Start(TutorialDone);
        ClearBoard();
        Grid grid = Grid.instance;
        // A wall down column 6 for y 0 to 8 leaves (6, 9) as the only gap.
        for (int y = 0; y < 9; y++)
        {
            grid.ActivateBlock(6, y, Color.white);
        }
        Node chicken = ChickenNode;
        Stack<Vector3> path = null;
        bool failed = false;

        PathRequestManager.RequestPath(Player.instance.transform.position, grid.nodeGrid[8, 0].worldPosition, (p, ok) => path = p, () => failed = true);
        Engine.Step();
        // For a chicken left of the wall, the route runs to (6, 9) and then on to (8, 0): (6 - cx)
        // + (9 - cy) + 2 + 9 = 26 - cx - cy. For example, a chicken at (2, 3) gives 21 steps, and
        // the start cell is not counted.
        Assert.Equal(26 - chicken.gridX - chicken.gridY, path.Count);
        // Path points carry the CharDiffy offset, so it is removed before looking up the cell; the
        // first point must be one side-step from the chicken.
        Assert.Equal(1, Mathf.Abs(grid.NodeFromWorldPoint(path.Peek() - GameUtils.CharDiffy).gridX - chicken.gridX)
            + Mathf.Abs(grid.NodeFromWorldPoint(path.Peek() - GameUtils.CharDiffy).gridY - chicken.gridY));
        Assert.Equal(grid.nodeGrid[8, 0].worldPosition + GameUtils.CharDiffy, path.Last());

        // These four blocks close every side of (8, 4), so no path can reach it.
        grid.ActivateBlock(7, 4, Color.white);
        grid.ActivateBlock(9, 4, Color.white);
        grid.ActivateBlock(8, 3, Color.white);
        grid.ActivateBlock(8, 5, Color.white);
        PathRequestManager.RequestPath(Player.instance.transform.position, grid.nodeGrid[8, 4].worldPosition, (p, ok) => path = null, () => failed = true);
        // A request queued behind the failing one is still answered.
        PathRequestManager.RequestPath(Player.instance.transform.position, grid.nodeGrid[8, 8].worldPosition, (p, ok) => path = p, () => path = null);
        // The first step answers only the failing request; the queued one waits for the second
        // step.
        Engine.Step();
        Assert.True(failed);
        Engine.Step();
        Assert.Equal(grid.nodeGrid[8, 8].worldPosition + GameUtils.CharDiffy, path.Last());
    }

    [Fact]
    public void EveryEnemyGetsAPoolThoughThereAreFewerBoardItems()
    {
        Start(TutorialDone);
        GameObject enemy = new GameObject("enemy");
        enemy.AddComponent<CharIndex>().index = 1;
        // Two enemy prefabs share index 1 and there is only one board item; with the active enemy
        // recycled, the pool for index 1 must hold three.
        var board = new RandomGridPosition(10, 10, new[] { new GameObject("item") }, new[] { enemy, enemy });
        board.activeEnemies.Add(enemy);

        board.RecycleActiveEnemies();

        Assert.Equal(3, board.enemyPools[1].Count);
    }

    [Fact]
    public void TheThreeByThreeSquareFillsAllNineCells()
    {
        Host host = Start();
        host.Commands("wait 1");
        // Slot 2 holds piece index 10, the three-by-three square.
        Assert.Equal(10, MoveItem.instance.currentGameObjs[2].GetComponent<BlockMetadata>().index);

        host.Commands(Place(2, 6, 6), "wait 0.5");

        // Placing at (6, 6) must fill x and y 5 to 7, so the anchor is the square's centre.
        Assert.All(Enumerable.Range(5, 3).SelectMany(x => Enumerable.Range(5, 3).Select(y => (x, y))), c => Assert.True(Block(c.x, c.y)));
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void APieceDroppedOverTheChickenGoesBack()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        ClearBoard();
        GameObject piece = MoveItem.instance.currentGameObjs[0];
        Vector3 slot = piece.transform.position;
        Node chicken = ChickenNode;
        int[] cells = piece.GetComponent<BlockMetadata>().positions;
        int open = Grid.instance.randomGridPosition.openMap.Count();
        // An anchor that puts one of the piece's cells on the chicken and all of them on the board.
        (int x, int y) = Enumerable.Range(0, cells.Length / 2).Select(k => (x: chicken.gridX - cells[2 * k], y: chicken.gridY - cells[2 * k + 1]))
            .First(a => Enumerable.Range(0, cells.Length / 2).All(k => a.x + cells[2 * k] is >= 0 and < 10 && a.y + cells[2 * k + 1] is >= 0 and < 10));

        host.Commands(Place(0, x, y), "wait 0.2");

        // The piece returns to its slot, the open-cell count is unchanged and the chicken's cell
        // stays walkable.
        Assert.Equal(slot, piece.transform.position);
        Assert.Equal(open, Grid.instance.randomGridPosition.openMap.Count());
        Assert.True(chicken.walkable);
    }

    [Fact]
    public void DynamiteOnABlockSitsOnTheFreeCellBelowIt()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        ClearBoard();
        Grid.instance.ActivateBlock(7, 5, Color.white);
        host.Commands(Drop(Dynamite, 7, 5), "wait 0.1");

        GameObject lit = Get<GameObject>(MoveItem.instance, "dynamiteSprite");
        Assert.True(lit.activeSelf);
        // The charge sits on (7, 4), the cell at one lower y than the block at (7, 5).
        Assert.Same(Grid.instance.nodeGrid[7, 4], Get<Node>(lit.GetComponent<ExplosionChecker>(), "node"));
        host.Commands("wait 3");
        Assert.False(Block(7, 5));
    }

    [Fact]
    public void DynamiteTakesTheEnemiesInItsBlastAway()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        ClearBoard();
        Grid.instance.randomGridPosition.enemyLimit = 2;
        Grid.instance.AddEnemy();
        host.Commands("wait 8");
        GameObject enemy = Grid.instance.randomGridPosition.activeEnemies.Single();
        Node cell = Grid.instance.NodeFromWorldPoint(enemy.transform.position - GameUtils.CharDiffy);
        // The charge goes one cell left of the enemy, or right when the enemy is in column 0.
        int x = cell.gridX == 0 ? 1 : cell.gridX - 1;

        host.Commands(Drop(Dynamite, x, cell.gridY), "wait 3");

        Assert.Empty(Grid.instance.randomGridPosition.activeEnemies);
        Assert.False(enemy.activeSelf);
        Assert.True(cell.walkable);
    }

    [Fact]
    public void DynamiteAtTheBoardsEdgeClearsTheSquareShiftedIn()
    {
        Start(TutorialDone);
        Grid grid = Grid.instance;
        FillBoard();
        grid.DynamiteClear(9, 0);

        foreach (Node n in grid.nodeGrid)
        {
            // A corner blast at (9, 0) clears x 7 to 9 and y 0 to 2, kept inside the board.
            bool inSquare = n.gridX >= 7 && n.gridY <= 2;
            Assert.Equal(inSquare || n == ChickenNode, n.walkable);
        }
        // Row 0 loses three blocked cells from ten, leaving seven, or six when the chicken's free
        // cell is also in that row.
        Assert.Equal(ChickenNode.gridY == 0 ? 6 : 7, grid.rowCount[0]);
        Assert.Equal(7, grid.columnCount[9]);
    }

    [Fact]
    public void TheGridIsFullOnlyWhenNoPieceFitsAndNoDynamiteIsLeft()
    {
        Start(TutorialDone);
        Grid grid = Grid.instance;
        RandomGridPosition board = grid.randomGridPosition;
        MoveItem.instance.currentGameObjs = new Dictionary<int, GameObject> { { 0, Get<GameObject[]>(MoveItem.instance, "blocks")[6] } };
        FillBoard();
        // The row avoids the chicken's row, so only the four opened cells are free in it.
        int row = ChickenNode.gridY == 9 ? 8 : 9;
        // Opens x 6 to 9, four cells in a row.
        for (int x = 6; x < 10; x++)
        {
            grid.nodeGrid[x, row].walkable = true;
            grid.AddToOpenMap(x, row);
        }

        // With four open cells, the grid counts as not full only while dynamite is left. Adding
        // (5, row) to the open map alone, without making it walkable, is enough for the check to
        // find room.
        Assert.False(board.IsGridFull());
        UI.RemoveDynamite();
        UI.RemoveDynamite();
        Assert.True(board.IsGridFull());
        grid.AddToOpenMap(5, row);
        Assert.False(board.IsGridFull());
    }

    /// <summary>
    /// Progress is the score over the next threshold: 1500 / 2000 gives 75 and 9000 / 10000 gives
    /// 90. A score of exactly 1000 reports 100 to that achievement.
    /// </summary>
    [Theory]
    [InlineData(1000, "progress 100% to " + GPGSIds.achievement_1000_points)]
    [InlineData(1500, "progress 75% to " + GPGSIds.achievement_2000_points)]
    [InlineData(4000, "progress 80% to " + GPGSIds.achievement_5000_points)]
    [InlineData(6000, "progress 75% to " + GPGSIds.achievement_8000_points)]
    [InlineData(9000, "progress 90% to " + GPGSIds.achievement_10000_points)]
    public void GameOverReportsProgressToTheNextPointsAchievement(int score, string report)
    {
        Start(TutorialDone);
        Set(UI, "score", score);
        UI.GameOver();
        // The leaderboard score is reported before the achievement progress.
        Assert.Equal(new[] { "score " + score + " to " + GPGSIds.leaderboard_block_farm_points_leaders, report }, Social.reports);
    }
}
