// Stands in for Unity's Time, Input, Screen, Camera (orthographic), SpriteRenderer, Sprite, Animator
// (clips with events), audio (silent), Resources, TextAsset, JsonUtility, Application and Social.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, unscaledNow;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Engine.step * timeScale;
        public static float realtimeSinceStartup => (float)unscaledNow;

        internal static void Advance(float step)
        {
            now += step * timeScale;
            unscaledNow += step;
        }

        internal static void Reset()
        {
            now = unscaledNow = 0;
            timeScale = 1f;
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Touch[] touches = new Touch[0];

        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static Vector3 mousePosition { get; private set; }

        // Host: the touches of the coming frame; the mouse follows the first one.
        public static void SetTouches(params Touch[] current)
        {
            touches = current;
            if (current.Length > 0)
            {
                mousePosition = current[0].position;
            }
        }
    }

    public static class Screen
    {
        // Host: the screen's size in pixels.
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main =>
            Engine.Objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
                .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public float aspect => (float)Screen.width / Screen.height;

        Vector3 ViewSize => new Vector3(2f * orthographicSize * aspect, 2f * orthographicSize, 1f);

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * ViewSize.x, p.y + (v.y - 0.5f) * ViewSize.y, p.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 p = transform.position;
            return new Vector3((w.x - p.x) / ViewSize.x + 0.5f, (w.y - p.y) / ViewSize.y + 0.5f, w.z - p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);

        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));

        // Host: where a world point shows on the screen, in pixels.
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0f)));
    }

    // A blank sprite of a size in world units.
    public class Sprite : Object
    {
        public Bounds bounds;

        // Host: a blank placeholder for the art.
        public Sprite(string name, float width, float height)
        {
            this.name = name;
            bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0f));
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 size = sprite == null ? Vector3.zero : sprite.bounds.size;
                return new Bounds(transform.position, new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 0f));
            }
        }
    }

    // Plays the clips the host gives it: Play starts a state, SetTrigger plays the state of that name;
    // a clip's events call methods on the object's scripts, and at its end the next state follows.
    public class Animator : Behaviour
    {
        sealed class Clip
        {
            internal float length;
            internal string next;
            internal (float time, string method)[] events;
        }

        Dictionary<string, Clip> clips = new Dictionary<string, Clip>();
        string defaultState = "";
        float time;
        bool fresh;

        // Host: the canvas runs on unscaled time, as Unity's Unscaled Time update mode.
        public bool unscaledTime;

        public string state { get; private set; } = "";

        // Host: a clip; the first one added is the state the animator starts in.
        public void AddClip(string name, float length, string next, params (float time, string method)[] events)
        {
            clips[name] = new Clip { length = length, next = next, events = events };
            if (clips.Count == 1)
            {
                defaultState = state = name;
            }
        }

        public void Play(string stateName)
        {
            state = stateName;
            time = 0f;
            fresh = true;
        }

        public void SetTrigger(string name) => Play(name);

        internal void Restart() => Play(defaultState);

        internal void Tick(float dt)
        {
            if (!clips.TryGetValue(state, out Clip clip))
            {
                return;
            }
            string playing = state;
            float from = time;
            time += dt;
            foreach ((float at, string method) in clip.events)
            {
                if ((fresh ? at >= from : at > from) && at <= time)
                {
                    Engine.SendMessage(gameObject, method);
                    if (state != playing || time == 0f)
                    {
                        return;
                    }
                }
            }
            fresh = false;
            if (time >= clip.length && clip.next != null)
            {
                Play(clip.next);
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        // Host: an asset the scripts load by path.
        public static void Register(string path, Object asset) => registered[path] = asset;

        // A registered asset, else a text file from the Resources folder beside the program; else null.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(path, out Object asset))
            {
                return asset;
            }
            if (systemTypeInstance == typeof(TextAsset))
            {
                foreach (string ext in new[] { ".json", ".txt" })
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file))
                    {
                        return new TextAsset { name = path, text = File.ReadAllText(file) };
                    }
                }
            }
            return null;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        // Broken JSON throws ArgumentException, as Unity's does.
        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }
    }

    public static class Application
    {
        public static string persistentDataPath = "";
        // What OpenURL was given, for the host's view.
        public static readonly List<string> openedURLs = new List<string>();

        public static void OpenURL(string url) => openedURLs.Add(url);
    }

    public static class Social
    {
        // What was reported, for the host's view.
        public static readonly List<string> reports = new List<string>();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            reports.Add("score " + score + " to " + board);
            callback(true);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reports.Add("progress " + progress.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "% to " + achievementID);
            callback(true);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Host: loads the scene of that name.
        public static Action<string> loader;

        public static void LoadScene(string sceneName) => loader(sceneName);
    }
}
