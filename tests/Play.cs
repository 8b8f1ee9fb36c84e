using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

// The scripts keep their singletons in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the host's scenes on a seed and a new data folder and plays them with the host's commands.
static class Play
{
    public static Host Start(GameData saved = null, int seed = 1, string scene = "Game", string data = null)
    {
        data = data ?? Path.Combine(Path.GetTempPath(), "scene-host-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        if (saved != null)
        {
            File.WriteAllText(data + DataStorage.GAME_DATA, JsonUtility.ToJson(saved));
        }
        var host = new Host(seed, data, new StringWriter());
        host.Load(scene);
        return host;
    }

    public static GameData TutorialDone => new GameData { showGameTutorial = false };

    public static void Commands(this Host host, params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.True(host.Run(line), line);
        }
        Assert.Empty(Engine.errors);
    }

    public static GameData Saved() =>
        JsonUtility.FromJson<GameData>(File.ReadAllText(Application.persistentDataPath + DataStorage.GAME_DATA));

    public static T Get<T>(object target, string field) => (T)FieldOf(target, field).GetValue(target);

    public static void Set(object target, string field, object value) => FieldOf(target, field).SetValue(target, value);

    static FieldInfo FieldOf(object target, string field)
    {
        for (Type t = target.GetType(); ; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
            {
                return f;
            }
        }
    }

    public static string Point(Vector3 world)
    {
        Vector2 p = Host.ScreenPoint(world);
        return Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.y);
    }

    // Screen point of a pad piece's anchor cell.
    public static string Piece(int slot) => Point(MoveItem.instance.currentGameObjs[slot].transform.position);

    public static GameObject Food => Get<GameObject>(MoveItem.instance, "food");
    public static GameObject Dynamite => Get<GameObject>(MoveItem.instance, "dynamite");

    // The finger that drops food or dynamite on cell (x, y): the marker shows a little over a cell above it.
    public static string Drop(GameObject item, int x, int y) => $"drag {Point(item.transform.position)} cell:{x},{y - 1}";

    // The finger that lands a piece's anchor on cell (x, y): the anchor lies two rows above it, the piece's middle over it.
    public static string Place(int slot, int x, int y)
    {
        float xCenter = MoveItem.instance.currentGameObjs[slot].GetComponent<BlockMetadata>().xCenter;
        return FormattableString.Invariant($"drag {Piece(slot)} cell:{x - xCenter},{y - 2}");
    }

    public static Node ChickenNode => Grid.instance.NodeFromWorldPoint(Player.instance.transform.position - GameUtils.CharDiffy);

    public static UIController UI => UIController.instance;

    public static string Canvas => UI.GetComponent<Animator>().state;

    public static int Score => Get<int>(UI, "score");

    public static bool Block(int x, int y) => !Grid.instance.nodeGrid[x, y].walkable;

    // Clears the whole board with the game's own blast, leaving the chicken on its cell.
    public static void ClearBoard()
    {
        Grid grid = Grid.instance;
        for (int x = 1; x <= grid.gridSizeX; x += 3)
        {
            for (int y = 1; y <= grid.gridSizeY; y += 3)
            {
                grid.DynamiteClear(Math.Min(x, grid.gridSizeX - 2), Math.Min(y, grid.gridSizeY - 2));
            }
        }
    }

    // Clears the board and drops the food on the exit: the chicken walks out to the next level.
    public static void WalkOut(Host host)
    {
        ClearBoard();
        int[] exit = Grid.instance.randomGridPosition.exitPt1;
        host.Commands(Drop(Food, exit[0], exit[1]), "wait 25");
    }

    // The first tutorial step: piece 0 completes row 2; returns the cell of the item it leaves.
    public static BoardItem TutorialRow(Host host)
    {
        host.Commands("wait 1");
        host.Commands(Place(0, 3, 2), "wait 1");
        return Grid.instance.randomGridPosition.activeBoardItems.Single().GetComponent<BoardItem>();
    }

    // Lays a board item from a pool next to a cell next to the chicken, as Grid.AddBoardItem does after
    // a cleared line, and feeds the chicken there; returns the item's cell.
    public static Node Fetch(Host host, int pool)
    {
        Grid grid = Grid.instance;
        Node start = ChickenNode;
        // Neither the chicken nor the item may stand right above the food, where it is held when dropped.
        (Node food, Node cell) = grid.GetNeighbours(start).Where(n => n.gridY >= start.gridY && grid.Contains(n.gridX, n.gridY))
            .SelectMany(f => grid.GetNeighbours(f).Where(i => i.gridY <= f.gridY && i != start && grid.Contains(i.gridX, i.gridY)).Select(i => (f, i)))
            .First();
        GameObject item = grid.randomGridPosition.boardItemPools[pool].Get();
        item.transform.position = cell.worldPosition + GameUtils.CharDiffy;
        item.GetComponent<BoardItem>().gridX = cell.gridX;
        item.GetComponent<BoardItem>().gridY = cell.gridY;
        grid.randomGridPosition.activeBoardItems.Add(item);
        grid.RemoveFromOpenMap(cell.gridX, cell.gridY);
        host.Commands(Drop(Food, food.gridX, food.gridY), "wait 4");
        return cell;
    }

    // Takes every free cell.
    public static void FillBoard()
    {
        Grid grid = Grid.instance;
        foreach (Node n in grid.nodeGrid)
        {
            if (grid.Contains(n.gridX, n.gridY))
            {
                grid.ActivateBlock(n.gridX, n.gridY, Color.white);
            }
        }
    }

    // No dynamite left and every free cell but one taken, then food on that one: nothing fits, the game is over.
    public static void NoRoomLeft(Host host)
    {
        UI.RemoveDynamite();
        UI.RemoveDynamite();
        FillBoard();
        Node chicken = ChickenNode;
        int x = chicken.gridX == 0 ? 1 : 0;
        Grid.instance.nodeGrid[x, 5].walkable = true;
        Grid.instance.AddToOpenMap(x, 5);
        host.Commands(Drop(Food, x, 5));
    }
}
