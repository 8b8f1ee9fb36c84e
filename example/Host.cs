// The scene host: does Unity's part for the game's scripts. It starts the program (seed, data folder),
// loads the scenes laid out in Scenes.cs, steps frames, turns the commands read from standard input
// into touches and clicks, and prints the view, the stand-in for the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public class Host
    {
        public string scene;
        public readonly TextWriter output;

        // Starts the program afresh, as a player would: nothing left of an earlier run in memory.
        public Host(int seed, string dataDir, TextWriter output = null)
        {
            this.output = output ?? Console.Out;
            Engine.Reset();
            UnityEngine.Random.InitState(seed);
            Directory.CreateDirectory(dataDir);
            Application.persistentDataPath = dataDir;
            Application.openedURLs.Clear();
            Social.reports.Clear();
            DataStorage.gameData = new GameData();
            WorldData.index = 0;
            Screen.width = 550;
            Screen.height = 1000;
            LayerMask.SetName(8, "Input");
            LayerMask.SetName(9, "Board");
            SceneManager.loader = Load;
        }

        public void Load(string name)
        {
            Engine.BeginScene();
            switch (name)
            {
                case "Game":
                    Scenes.Game();
                    break;
                case "Store":
                    Scenes.Store();
                    break;
                case "MainMenu":
                    break;
                default:
                    throw new ArgumentException("no scene " + name);
            }
            scene = name;
            Engine.EndScene();
            Engine.Step();
        }

        // Steps the frames of S seconds of game time.
        public void Wait(float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds / Engine.step - 1e-3); i > 0; i--)
            {
                Engine.Step();
            }
        }

        // Runs one command line; false when it is not understood.
        public bool Run(string line)
        {
            string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            switch (words[0])
            {
                case "drag" when words.Length == 3:
                    Drag(Point(words[1]), Point(words[2]));
                    return true;
                case "click" when words.Length == 2:
                    GameObject button = Active<Button>(words[1]);
                    if (button == null)
                    {
                        output.WriteLine("no active button " + words[1]);
                        return false;
                    }
                    EventSystem.current.currentSelectedGameObject = button;
                    button.GetComponent<Button>().onClick.Invoke();
                    if (scene != "MainMenu")
                    {
                        Engine.Step();
                    }
                    return true;
                case "toggle" when words.Length == 2 && Active<Toggle>(words[1]) != null:
                    Toggle toggle = Active<Toggle>(words[1]).GetComponent<Toggle>();
                    toggle.isOn = !toggle.isOn;
                    return true;
                case "wait" when words.Length == 2:
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return true;
                case "show":
                    output.Write(View());
                    return true;
            }
            output.WriteLine("not understood: " + line);
            return false;
        }

        static GameObject Active<T>(string name) =>
            Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy && o.GetComponent<T>() != null);

        // A touch begins at a, moves to b over ten frames and ends there.
        public void Drag(Vector2 a, Vector2 b)
        {
            Touch(a, Vector2.zero, TouchPhase.Began);
            Vector2 last = a;
            for (int i = 1; i <= 10; i++)
            {
                Vector2 p = a + (b - a) * (i / 10f);
                Touch(p, p - last, TouchPhase.Moved);
                last = p;
            }
            Touch(b, Vector2.zero, TouchPhase.Ended);
            Input.SetTouches();
            Engine.Step();
        }

        static void Touch(Vector2 position, Vector2 delta, TouchPhase phase)
        {
            Input.SetTouches(new Touch { position = position, deltaPosition = delta, phase = phase });
            Engine.Step();
        }

        // "X,Y" in screen pixels, or "cell:X,Y", the middle of that board cell on screen.
        public Vector2 Point(string text)
        {
            bool cell = text.StartsWith("cell:");
            float[] xy = text.Substring(cell ? 5 : 0).Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return cell ? CellPoint(xy[0], xy[1]) : new Vector2(xy[0], xy[1]);
        }

        public static Vector2 CellPoint(float x, float y)
        {
            Vector3 origin = Grid.instance.nodeGrid[0, 0].worldPosition;
            float d = Grid.instance.NodeDiameter;
            return ScreenPoint(origin + new Vector3(x * d, y * d, 0f));
        }

        public static Vector2 ScreenPoint(Vector3 world) => Camera.main.WorldToScreenPoint(world);

        static string Pixels(Vector3 world)
        {
            Vector2 p = ScreenPoint(world);
            return Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.y);
        }

        public string View()
        {
            var view = new StringBuilder();
            view.AppendLine("== scene " + scene + ", time " + Time.realtimeSinceStartup.ToString("0.0", CultureInfo.InvariantCulture) + " s");
            if (scene == "Game")
            {
                GameView(view);
            }
            else if (scene == "Store")
            {
                StoreView(view);
            }
            else
            {
                view.AppendLine("an empty scene: no script of this project belongs to it");
            }
            foreach (string url in Application.openedURLs)
            {
                view.AppendLine("opened URL: " + url);
            }
            foreach (string report in Social.reports)
            {
                view.AppendLine("reported: " + report);
            }
            return view.ToString();
        }

        static string TextOf(string name) => Engine.Objects.FirstOrDefault(o => o.name == name)?.GetComponent<Text>()?.text;

        static void Texts(StringBuilder view, string panel)
        {
            GameObject root = Engine.Objects.FirstOrDefault(o => o.name == panel);
            if (root != null && root.activeInHierarchy)
            {
                IEnumerable<string> texts = root.GetComponentsInChildren<Text>().Where(t => t.text != "").Select(t => t.name + ": " + t.text.Replace("\n", " "));
                view.AppendLine(panel + ": " + string.Join(" | ", texts));
            }
        }

        void GameView(StringBuilder view)
        {
            string state = UIController.instance.GetComponent<Animator>().state;
            view.AppendLine($"{TextOf("scoreTitle")} {TextOf("score")} | {TextOf("levelTitle")} {TextOf("level")} | lives {TextOf("lives")} | coins {TextOf("coins")} | dynamite {(Engine.Objects.Any(o => o.name == "dynamite" && o.activeInHierarchy) ? TextOf("dynamite") : "hidden")}");
            view.AppendLine("canvas: " + state);
            Texts(view, "tutorialPanel");
            Texts(view, "rotateBlocksPanel");
            var shown = new Dictionary<string, bool>
            {
                { "pausePanel", state.StartsWith("pauseMenu") },
                { "gameOverPanel", state.StartsWith("gameOver") || state == "treasurePanelActive" },
                { "treasurePanel", state.StartsWith("treasure") || state == "gameOverActiveIdle" },
                { "swipeTutorialPanel", state == "canvasSwipeTutorial" },
                { "tweetPanel", state == "settingsIn" },
            };
            foreach (KeyValuePair<string, bool> panel in shown.Where(p => p.Value))
            {
                Texts(view, panel.Key);
            }

            Grid grid = Grid.instance;
            RandomGridPosition rgp = grid.randomGridPosition;
            var marks = new Dictionary<Node, char>();
            // Marks the cell an object stands on; one that lies off the current board (left on the old one) is left out.
            void Mark(GameObject o, char mark)
            {
                Node n = grid.NodeFromWorldPoint(o.transform.position - GameUtils.CharDiffy);
                if (n != null)
                {
                    marks[n] = mark;
                }
            }
            foreach (GameObject item in rgp.activeBoardItems)
            {
                Mark(item, item.tag == "Coin" ? 'c' : item.tag == "Life" ? 's' : 'd');
            }
            foreach (GameObject enemy in rgp.activeEnemies)
            {
                Mark(enemy, 'E');
            }
            GameObject food = Engine.Objects.FirstOrDefault(o => o.tag == "Food" && o.transform.parent == null && o.activeInHierarchy);
            if (food != null)
            {
                Mark(food, 'F');
            }
            Mark(Player.instance.gameObject, 'P');
            view.AppendLine($"board {grid.gridSizeX} x {grid.gridSizeY}, exit ({rgp.exitPt1[0]}, {rgp.exitPt1[1]}), screen from column {(Camera.main.ViewportToWorldPoint(Vector3.zero).x - grid.nodeGrid[0, 0].worldPosition.x) / grid.NodeDiameter + 0.5f:0.0}");
            for (int y = grid.gridSizeY - 1; y >= 0; y--)
            {
                var row = new StringBuilder();
                for (int x = 0; x < grid.gridSizeX; x++)
                {
                    Node n = grid.nodeGrid[x, y];
                    row.Append(marks.TryGetValue(n, out char mark) ? mark : n.gameObj.activeSelf ? '#' : '.');
                }
                view.AppendLine(row.ToString());
            }

            var pad = new List<string>();
            foreach (KeyValuePair<int, GameObject> piece in MoveItem.instance.currentGameObjs.OrderBy(p => p.Key))
            {
                if (piece.Value.activeInHierarchy)
                {
                    pad.Add($"piece {piece.Value.GetComponent<BlockMetadata>().index} at {Pixels(piece.Value.transform.position)}");
                }
            }
            foreach (string tag in new[] { "Food", "Dyn" })
            {
                GameObject item = Engine.Objects.FirstOrDefault(o => o.tag == tag && o.layer == 8 && o.activeInHierarchy && o.GetComponent<BoardItem>() == null);
                if (item != null)
                {
                    pad.Add((tag == "Food" ? "food" : "dynamite") + " at " + Pixels(item.transform.position));
                }
            }
            view.AppendLine("pad: " + string.Join(" | ", pad));
        }

        static void StoreView(StringBuilder view)
        {
            view.AppendLine($"{TextOf("storeTitle")}: coins {TextOf("coins")} | {TextOf("whiteBunnyName")}, {TextOf("brownBunnyName")}, {TextOf("nerdBunnyName")}");
            view.AppendLine("store: " + Engine.Objects.First(o => o.name == "StoreCanvas").GetComponent<Animator>().state);
            view.AppendLine("confirm: " + TextOf("confirmMessage") + " [" + TextOf("ok") + "]");
            view.AppendLine("unlocked: " + string.Join(", ", DataStorage.gameData.unlockedCharList));
        }

        public static int Main(string[] args)
        {
            int seed = Environment.TickCount;
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "chicken-blocks");
            string sceneName = "Game";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seed")
                {
                    seed = int.Parse(args[++i]);
                }
                else if (args[i] == "--data")
                {
                    data = args[++i];
                }
                else
                {
                    sceneName = args[i];
                }
            }
            var host = new Host(seed, data);
            host.Load(sceneName);
            bool ok = true;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                ok &= host.Run(line);
            }
            return ok && Engine.errors.Count == 0 ? 0 : 1;
        }
    }
}
