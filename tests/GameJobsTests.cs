/*
 * Each test builds a fresh Game scene through Play.Start, which writes the given GameData into a
 * new data folder and loads the scene on a seed. It then drives the scene with host command lines
 * and checks the game's static singletons (Grid, MoveItem, Player, UIController) and the host's
 * text View. Play.Commands fails a test on any line the host rejects and on any engine error
 * logged meanwhile. Pieces and food are moved by the screen drags that Place and Drop build, so
 * one check covers input, pathing and scoring together. FreeAnchor and Neighbours pick cells from
 * the live board, so the checks hold for whatever board the seed produces.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

// The jobs of the Game scene and the saved data, each through the host's Game scene and commands.
public class GameJobsTests
{
    /// <summary>
    /// Checks the first board after saved data turns the tutorial off: a 10×10 grid, the chicken in
    /// the left half, the exit in column 9 and the next board laid out to the right of the current
    /// one.
    /// </summary>
    [Fact]
    public void StartsAGameOnSavedDataWithTheBoardThePadAndTheHud()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        Grid grid = Grid.instance;

        Assert.Equal(10, grid.gridSizeX);
        Assert.Equal(10, grid.gridSizeY);
        Assert.True(ChickenNode.gridX < 5);
        Assert.Equal(9, grid.randomGridPosition.exitPt1[0]);
        Assert.True(grid.nodeGridTwo[0, 0].worldPosition.x > grid.nodeGrid[9, 0].worldPosition.x);
        // Between 50 and 90 of the 100 cells start out in the open map.
        Assert.InRange(grid.randomGridPosition.openMap.Count(), 50, 90);
        // Screen x of the three pad pieces, ordered by slot key; the pieces must run left to right
        // and stay inside the screen width.
        float[] slots = MoveItem.instance.currentGameObjs.OrderBy(p => p.Key).Select(p => Host.ScreenPoint(p.Value.transform.position).x).ToArray();
        Assert.Equal(3, slots.Length);
        Assert.True(slots[0] < slots[1] && slots[1] < slots[2] && slots[2] < Screen.width);
        // The starting HUD of two lives, no coins and two dynamite is the baseline that the item
        // and dynamite tests count from.
        Assert.Contains("Score 0 | Level 1 | lives x2 | coins x0 | dynamite 2", host.View());
        Assert.All(grid.randomGridPosition.boardItemPools.Concat(grid.randomGridPosition.enemyPools), pool => Assert.True(pool != null));
        // The chicken's first three children: child 1 must sort exactly one above child 0, and
        // child 2 level with child 1.
        SpriteRenderer[] chicken = Enumerable.Range(0, 3).Select(i => Player.instance.transform.GetChild(i).GetComponent<SpriteRenderer>()).ToArray();
        Assert.Equal(chicken[0].sortingOrder + 1, chicken[1].sortingOrder);
        Assert.Equal(chicken[1].sortingOrder, chicken[2].sortingOrder);

        // Every string value of the loaded language dictionary; each Text held in a non-public
        // instance field of GameLang must show one of them, while fields of other types or null
        // fields fail the is pattern and are skipped.
        string[] language = typeof(LangDict).GetFields().Select(f => (string)f.GetValue(LanguageManager.instance.langDict)).ToArray();
        foreach (FieldInfo f in typeof(GameLang).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (f.GetValue(UI.GetComponent<GameLang>()) is Text label)
            {
                Assert.Contains(label.text, language);
            }
        }
    }

    /// <summary>
    /// Places piece 0 on a free spot, then tries piece 1 off the board and onto piece 0's anchor,
    /// and finally uses up all three slots.
    /// </summary>
    [Fact]
    public void APieceTurnsFreeCellsIntoBlocksOrGoesBackToItsSlot()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        GameObject piece = MoveItem.instance.currentGameObjs[0];
        // Colour of the piece's first child's first child; every cell the piece fills must take it
        // over.
        Color colour = piece.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color;
        (int x, int y) = FreeAnchor(piece.GetComponent<BlockMetadata>());

        host.Commands(Place(0, x, y), "wait 0.5");
        // positions holds x,y offsets in pairs, so cell k lies at (positions[2k], positions[2k+1])
        // from the anchor, hence the step of 2.
        int[] cells = piece.GetComponent<BlockMetadata>().positions;
        for (int i = 0; i < cells.Length; i += 2)
        {
            Assert.True(Block(x + cells[i], y + cells[i + 1]));
            Assert.Equal(colour, Grid.instance.nodeGrid[x + cells[i], y + cells[i + 1]].gameObj.GetComponent<SpriteRenderer>().color);
        }
        // A placed piece leaves the pad, so its slot key is gone from currentGameObjs.
        Assert.False(MoveItem.instance.currentGameObjs.ContainsKey(0));

        GameObject second = MoveItem.instance.currentGameObjs[1];
        Vector3 slot = second.transform.position;
        // Row 14 is off the 10-row board, so piece 1 must come back to the slot position saved
        // just before.
        host.Commands(Place(1, 2, 14), "wait 0.2");
        Assert.Equal(slot, second.transform.position);
        // Anchoring piece 1 where piece 0 was anchored must be refused as well and send it back to
        // its slot.
        host.Commands(Place(1, x, y), "wait 0.2");
        Assert.Equal(slot, second.transform.position);

        (x, y) = FreeAnchor(second.GetComponent<BlockMetadata>());
        host.Commands(Place(1, x, y), "wait 0.2");
        GameObject third = MoveItem.instance.currentGameObjs[2];
        (x, y) = FreeAnchor(third.GetComponent<BlockMetadata>());
        // Once all three slots are used the pad fills again: three active pieces besides the last
        // one placed.
        host.Commands(Place(2, x, y), "wait 1.5");
        Assert.Equal(3, MoveItem.instance.currentGameObjs.Values.Count(p => p.activeInHierarchy && p != third));
    }

    /// <summary>
    /// Without saved data the tutorial board is used; its first row clear gives 10 points, empties
    /// row 2, resets rowCount[2] to 0 and leaves one board item on that row.
    /// </summary>
    [Fact]
    public void AFullRowShrinksAwayForTenPointsAndLeavesAnItem()
    {
        Host host = Start();
        BoardItem item = TutorialRow(host);

        Assert.Equal(10, Score);
        Assert.Equal(2, item.gridY);
        Assert.All(Enumerable.Range(0, 10), x => Assert.False(Block(x, 2)));
        Assert.Equal(0, Grid.instance.rowCount[2]);
    }

    [Fact]
    public void APieceThatCompletesARowAndAColumnClearsBoth()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        ClearBoard();
        int[] cells = MoveItem.instance.currentGameObjs[0].GetComponent<BlockMetadata>().positions;
        // The anchor lies right of the chicken; the row and the column through the piece's first cell are filled but for the piece.
        int x = 9 - cells.Where((v, k) => k % 2 == 0).Max(), y = 5;
        // The row and column that cross at the piece's first cell; for example, with a largest x
        // offset of 2 the anchor is (7,5), and a first offset of (0,0) gives row 5 and column 7.
        int row = y + cells[1], column = x + cells[0];
        bool OfPiece(int cx, int cy) => Enumerable.Range(0, cells.Length / 2).Any(k => x + cells[2 * k] == cx && y + cells[2 * k + 1] == cy);
        // Fills both lines with white blocks except the piece's own cells; the row pass also skips
        // the chicken's cell, and the column pass skips the crossing cell that the row pass
        // already handled.
        for (int i = 0; i < 10; i++)
        {
            if (!OfPiece(i, row) && Grid.instance.nodeGrid[i, row] != ChickenNode)
            {
                Grid.instance.ActivateBlock(i, row, Color.white);
            }
            if (!OfPiece(column, i) && i != row)
            {
                Grid.instance.ActivateBlock(column, i, Color.white);
            }
        }
        // The row pass leaves the chicken's cell empty, so the row can only become complete if the
        // chicken stands elsewhere.
        Assert.NotEqual(row, ChickenNode.gridY);

        host.Commands(Place(0, x, y), "wait 1");

        // Two lines at 10 points each give 20, both line counters drop back to 0, and no counter
        // anywhere falls below zero after the shared cell is cleared by both lines.
        Assert.Equal(20, Score);
        Assert.All(Enumerable.Range(0, 10), i => Assert.False(Block(i, row) || Block(column, i)));
        Assert.Equal(0, Grid.instance.rowCount[row]);
        Assert.Equal(0, Grid.instance.columnCount[column]);
        Assert.All(Grid.instance.rowCount.Concat(Grid.instance.columnCount), count => Assert.True(count >= 0));
    }

    /// <summary>
    /// On seed 4, the nextIndex each slot shows before rotate is clicked must become that slot's
    /// index afterwards, with every pad piece still active.
    /// </summary>
    [Fact]
    public void RotateSwapsEachPadPieceForItsQuarterTurn()
    {
        Host host = Start(TutorialDone, seed: 4);
        host.Commands("wait 1");
        int[] next = Enumerable.Range(0, 3).Select(i => MoveItem.instance.currentGameObjs[i].GetComponent<BlockMetadata>().nextIndex).ToArray();

        host.Commands("click rotate", "wait 1");

        Assert.Equal(next, Enumerable.Range(0, 3).Select(i => MoveItem.instance.currentGameObjs[i].GetComponent<BlockMetadata>().index));
        Assert.All(MoveItem.instance.currentGameObjs.Values, p => Assert.True(p.activeInHierarchy));
    }

    [Fact]
    public void TheChickenWalksToReachableFoodAndStaysForFoodItCannotReach()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        Node start = ChickenNode;
        // A free neighbour of the chicken's cell whose gridY is no greater than the chicken's,
        // used as a reachable target.
        Node target = Grid.instance.GetNeighbours(start).First(n => n.gridY <= start.gridY && Grid.instance.Contains(n.gridX, n.gridY));

        host.Commands(Drop(Food, target.gridX, target.gridY), "wait 0.2");
        // Right after the drop the food has no parent; once the chicken stands on the target, the
        // food has a parent again.
        Assert.Null(Food.transform.parent);
        host.Commands("wait 2");
        Assert.Same(target, ChickenNode);
        Assert.NotNull(Food.transform.parent);

        // A cell in columns 6 to 9 and rows 1 to 8 that is free and has a free cell at gridY+1;
        // after food is dropped there, the chicken must stay on the target and the cell must stay
        // free.
        Node away = Enumerable.Range(6, 4).SelectMany(x => Enumerable.Range(1, 8).Select(y => Grid.instance.nodeGrid[x, y]))
            .First(n => Grid.instance.Contains(n.gridX, n.gridY) && Grid.instance.Contains(n.gridX, n.gridY + 1));
        host.Commands(Drop(Food, away.gridX, away.gridY), "wait 2");
        Assert.Same(target, ChickenNode);
        Assert.NotNull(Food.transform.parent);
        Assert.True(Grid.instance.Contains(away.gridX, away.gridY));

        // A piece touched on the frame after the drop, before the path has failed: the food still goes back to its own slot.
        Vector3 slot = Food.transform.position;
        // finger is where the food sits; cell is the screen point of the cell at gridY - 1, the
        // same spot Drop aims at.
        Vector2 finger = Host.ScreenPoint(Food.transform.position), cell = Host.ScreenPoint(Grid.instance.nodeGrid[away.gridX, away.gridY - 1].worldPosition);
        Vector2 piece = Host.ScreenPoint(MoveItem.instance.currentGameObjs[0].transform.position);
        // One touch per Engine.Step frame: the food is dragged to that cell and released, then
        // piece 0 is pressed and released on the next two frames.
        foreach ((Vector2 at, TouchPhase phase) in new[] { (finger, TouchPhase.Began), (cell, TouchPhase.Moved), (cell, TouchPhase.Ended), (piece, TouchPhase.Began), (piece, TouchPhase.Ended) })
        {
            Input.SetTouches(new Touch { position = at, phase = phase });
            Engine.Step();
        }
        host.Commands("wait 1");
        // The food must be back at the position saved before the drag.
        Assert.Equal(slot, Food.transform.position);

        // The first blocked cell in rows 0 to 8 with a free cell at gridY+1; food dropped onto
        // that block has a parent again within 0.1 s, and the chicken does not move.
        Node taken = Enumerable.Range(0, 10).SelectMany(x => Enumerable.Range(0, 9).Select(y => Grid.instance.nodeGrid[x, y]))
            .First(n => Block(n.gridX, n.gridY) && Grid.instance.Contains(n.gridX, n.gridY + 1));
        host.Commands(Drop(Food, taken.gridX, taken.gridY), "wait 0.1");
        Assert.NotNull(Food.transform.parent);
        Assert.Same(target, ChickenNode);
    }

    /// <summary>
    /// Fetch places an item from the given pool beside a cell next to the chicken and feeds the
    /// chicken there: pool 0 raises lives to 3, pool 1 raises coins to 1 and pool 2 raises dynamite
    /// to 3.
    /// </summary>
    [Theory]
    [InlineData(0, "lives x3 | coins x0 | dynamite 2")]
    [InlineData(1, "lives x2 | coins x1 | dynamite 2")]
    [InlineData(2, "lives x2 | coins x0 | dynamite 3")]
    public void TheChickenStepsOntoAnItemNextToTheFood(int pool, string hud)
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        Node item = Fetch(host, pool);

        // The chicken ends on the item's cell, the item is gone from activeBoardItems, the score
        // reads 20 and the cell is walkable again.
        Assert.Same(item, ChickenNode);
        Assert.Contains(hud, host.View());
        Assert.Equal(20, Score);
        Assert.Empty(Grid.instance.randomGridPosition.activeBoardItems);
        Assert.True(item.walkable);
    }

    /// <summary>
    /// Food on the exit of an emptied board: after 25 s the chicken has walked out, level 2 shows
    /// and the score is 10.
    /// </summary>
    [Fact]
    public void FoodOnTheExitTakesTheChickenOutToTheNextLevel()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        ClearBoard();
        // Cloned so exit[1] still holds the old exit row even if exitPt1 is rewritten in place for
        // the new board.
        int[] exit = (int[])Grid.instance.randomGridPosition.exitPt1.Clone();
        // After the walk-out this array must be the same object as nodeGrid, with the chicken in
        // its column 0 on the old exit's row.
        Node[,] next = Grid.instance.nodeGridTwo;

        host.Commands(Drop(Food, exit[0], exit[1]), "wait 25");

        Assert.Contains("Score 10 | Level 2 |", host.View());
        Assert.Same(next, Grid.instance.nodeGrid);
        Assert.Equal(next[0, exit[1]], ChickenNode);
        // The camera centres on node (4,4) of the new board plus 0.25 in x, compared to 2
        // decimals.
        Assert.Equal(Grid.instance.nodeGrid[4, 4].worldPosition.x + 0.25f, Camera.main.transform.position.x, 2);
        Assert.Equal(9, Grid.instance.randomGridPosition.exitPt1[0]);
        Assert.True(Grid.instance.nodeGridTwo[0, 0].worldPosition.x > Grid.instance.nodeGrid[9, 0].worldPosition.x);
        Assert.True(MoveItem.instance.currentGameObjs.Values.All(p => p.activeInHierarchy));
    }

    [Fact]
    public void OnTheNextBoardTheChickenStillWalksOntoFoodWhoseLastStepIsAlongARow()
    {
        Host host = Start(TutorialDone);
        host.Commands("wait 1");
        WalkOut(host);
        ClearBoard();
        Node start = ChickenNode;
        // After one walk-out, the food goes in column 1, one row off the chicken's row: gridY - 1,
        // or gridY + 1 when the chicken is on row 0.
        int y = start.gridY > 0 ? start.gridY - 1 : start.gridY + 1;
        // With the chicken in column 0 after the walk-out and (1, its row) blocked, the path to
        // (1, y) has to pass through (0, y), so its last step runs along row y.
        Grid.instance.ActivateBlock(1, start.gridY, Color.white);

        host.Commands(Drop(Food, 1, y), "wait 4");

        Assert.Equal((1, y), (ChickenNode.gridX, ChickenNode.gridY));
    }

    [Fact]
    public void TheWideBoardOfLevelNineCanBeSwipedAndItsTutorialHidden()
    {
        // Seed 3, with the level field set to 7 by reflection, so that two walk-outs reach level
        // 9, whose board is 12 columns wide.
        Host host = Start(TutorialDone, seed: 3);
        host.Commands("wait 1");
        Set(UI, "level", 7);
        WalkOut(host);
        WalkOut(host);

        Assert.Equal(9, UI.Level);
        Assert.Equal(12, Grid.instance.gridSizeX);
        // Level 9 opens the swipe tutorial with time stopped; ticking swipeToggle and closing
        // saves showSwipeTutorial as false and restarts time.
        Assert.Equal("canvasSwipeTutorial", Canvas);
        Assert.Equal(0f, Time.timeScale);
        host.Commands("toggle swipeToggle", "click swipeClose");
        Assert.False(Saved().showSwipeTutorial);
        Assert.Equal(1f, Time.timeScale);
        Assert.All(MoveItem.instance.currentGameObjs.Values, p => Assert.True(p.activeInHierarchy));

        float left = Camera.main.transform.position.x;
        // A leftward drag from x 400 to 100 moves the camera 1 unit right, compared to 3 decimals;
        // the drag back returns it to the saved x.
        host.Commands("drag 400,600 100,600", "wait 0.2");
        Assert.Equal(left + 1f, Camera.main.transform.position.x, 3);
        ClearBoard();
        // Placing piece 1 removes only slot 1; the pad does not refill while slots 0 and 2 are
        // still held.
        host.Commands(Place(1, 6, 5), "wait 1");
        Assert.Equal(new[] { 0, 2 }, MoveItem.instance.currentGameObjs.Keys.OrderBy(k => k));
        host.Commands("drag 100,600 400,600", "wait 0.2");
        Assert.Equal(left, Camera.main.transform.position.x, 3);
    }

    [Fact]
    public void DynamiteClearsItsSquareAndHidesWhenNoneIsLeft()
    {
        // Seed 3; spends both starting dynamite, checking the HUD count after each blast and that
        // no cell of the 3×3 square around the target is blocked.
        Host host = Start(TutorialDone, seed: 3);
        host.Commands("wait 1");
        for (int left = 1; left >= 0; left--)
        {
            // The target lies in columns and rows 2 to 7, so its 3×3 square stays on the board; it
            // must be free, not the chicken's cell, have a free cell at gridY+1 and fail
            // Neighbours against the chicken.
            Node target = Enumerable.Range(2, 6).SelectMany(x => Enumerable.Range(2, 6).Select(y => Grid.instance.nodeGrid[x, y]))
                .First(n => n.walkable && n != ChickenNode && Grid.instance.Contains(n.gridX, n.gridY + 1) && !Neighbours(n, ChickenNode));
            host.Commands(Drop(Dynamite, target.gridX, target.gridY), "wait 1");
            Assert.Contains("dynamite " + left, host.View());
            host.Commands("wait 3");
            for (int x = target.gridX - 1; x <= target.gridX + 1; x++)
            {
                for (int y = target.gridY - 1; y <= target.gridY + 1; y++)
                {
                    Assert.False(Block(x, y));
                }
            }
        }
        // With no dynamite left, the dynamite object is deactivated.
        Assert.False(Dynamite.activeSelf);
    }

    [Fact]
    public void PauseHidesTheInputAndStopsTimeUntilResume()
    {
        // Pause stops time, hides the food and the pad pieces and shows the paused panel; resume
        // restores time, the idle canvas and every hidden object.
        Host host = Start(TutorialDone);
        host.Commands("wait 1", "click pause", "wait 1");

        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("pauseMenuIdle", Canvas);
        Assert.False(Food.activeInHierarchy);
        Assert.All(MoveItem.instance.currentGameObjs.Values, p => Assert.False(p.activeInHierarchy));
        Assert.Contains("pausePanel: paused: Paused", host.View());

        host.Commands("click resume", "wait 1");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("canvasIdle", Canvas);
        Assert.True(Food.activeInHierarchy && Dynamite.activeInHierarchy);
        Assert.All(MoveItem.instance.currentGameObjs.Values, p => Assert.True(p.activeInHierarchy));
    }

    [Fact]
    public void TheTutorialLeadsFromTheFixedBoardToTheRotateHint()
    {
        // With no saved data the tutorial board is fixed: exit (9,1), chicken (1,1) and set
        // blocks, with (9,1) blocked until the dynamite step.
        Host host = Start();
        host.Commands("wait 1");
        Assert.Equal(new[] { 9, 1 }, Grid.instance.randomGridPosition.exitPt1);
        Assert.Equal((1, 1), (ChickenNode.gridX, ChickenNode.gridY));
        Assert.True(Block(0, 2) && Block(9, 1) && Block(4, 0) && !Block(2, 2));
        Assert.Contains("tutorialText: " + LanguageManager.instance.langDict.tutorial1, host.View());

        // Each step must bring up the next tutorial text: clearing row 2 leaves a dynamite item,
        // the chicken is fed beside it, a blast at (8,1) frees the exit, and food on the exit
        // walks the chicken out.
        BoardItem item = TutorialRow(host);
        Assert.Equal("Dyn", item.tag);
        Assert.Contains(LanguageManager.instance.langDict.tutorial2, host.View());
        host.Commands(Drop(Food, item.gridX - 1, 2), "wait 6");
        Assert.Contains(LanguageManager.instance.langDict.tutorial3, host.View());
        host.Commands(Drop(Dynamite, 8, 1), "wait 4");
        Assert.Contains(LanguageManager.instance.langDict.tutorial4, host.View());
        Assert.False(Block(9, 1));
        host.Commands(Drop(Food, 9, 1));
        // Polls every 0.5 s, up to 40 times or 20 s, until the tutorial flag held in memory turns
        // false.
        for (int i = 0; i < 40 && DataStorage.gameData.showGameTutorial; i++)
        {
            host.Commands("wait 0.5");
        }
        Assert.Contains(LanguageManager.instance.langDict.tutorial5, host.View());

        // Nine seconds later level 2 runs, the saved flag is false, and the rotate hint has
        // replaced the tutorial panel until rotateHintClose is clicked.
        host.Commands("wait 9");
        Assert.Equal(2, UI.Level);
        Assert.False(Saved().showGameTutorial);
        Assert.Contains("rotateBlocksPanel: attention: Attention! | rotateBlocksText: " + LanguageManager.instance.langDict.rotate_blocks, host.View());
        Assert.DoesNotContain("tutorialPanel", host.View());
        host.Commands("click rotateHintClose");
        Assert.DoesNotContain("rotateBlocksPanel", host.View());
    }

    [Fact]
    public void SavedDataIsReadBackAndTheLabelsComeFromTheLanguageFile()
    {
        // A save with lang null is read back with lang set to en, and the scoreTitle label equals
        // the score entry of Resources/Lang/en.json.
        Start(new GameData { highScore = 77, totalCoins = 5, showGameTutorial = false, lang = null });
        Assert.Equal(77, DataStorage.gameData.highScore);
        Assert.Equal("en", DataStorage.gameData.lang);
        string file = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Lang", "en.json"));
        Assert.Equal(JsonUtility.FromJson<LangDict>(file).score, Engine.Objects.First(o => o.name == "scoreTitle").GetComponent<Text>().text);

        // A second folder whose data file holds broken JSON: loading falls back to defaults, with
        // a high score of 0 and the tutorial on.
        string data = Path.Combine(Path.GetTempPath(), "scene-host-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        File.WriteAllText(data + DataStorage.GAME_DATA, "{ broken");
        Start(data: data);
        Assert.Equal(0, DataStorage.gameData.highScore);
        Assert.True(DataStorage.gameData.showGameTutorial);
    }

    /// <summary>
    /// True when a is at most one column and two rows from b; for example, (3,3) against (4,5)
    /// counts, while (3,3) against (5,3) does not.
    /// </summary>
    static bool Neighbours(Node a, Node b) => Math.Abs(a.gridX - b.gridX) <= 1 && Math.Abs(a.gridY - b.gridY) <= 2;

    // A free anchor where every cell of the piece is free.
    static (int, int) FreeAnchor(BlockMetadata piece)
    {
        RandomGridPosition board = Grid.instance.randomGridPosition;
        // Scans the open map's parallel listX and listY entries in order and returns the first
        // anchor that fits.
        for (int i = 0; i < board.openMap.listX.Count; i++)
        {
            int x = board.openMap.listX[i], y = board.openMap.listY[i];
            bool fits = true;
            for (int k = 0; k < piece.positions.Length; k += 2)
            {
                // The range checks come before Grid.Contains in the && chain, so Contains only
                // sees cells inside the 10×10 board; one failing cell leaves fits false for that
                // anchor.
                fits &= x + piece.positions[k] is >= 0 and < 10 && y + piece.positions[k + 1] is >= 0 and < 10 && Grid.instance.Contains(x + piece.positions[k], y + piece.positions[k + 1]);
            }
            if (fits)
            {
                return (x, y);
            }
        }
        // Reached only when no anchor in the open map fits the piece.
        throw new InvalidOperationException("no room");
    }

}
