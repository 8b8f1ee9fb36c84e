/*
 * Shared helpers: white colours at set alpha levels, a vertical offset for characters, coroutines
 * for delays and sprite fades, and sound playback that follows the saved sound setting. The
 * coroutines only run when passed to StartCoroutine.
 */
using UnityEngine;
using System.Collections;

public static class GameUtils 
{
    public static Color eigthy = new Color(1f, 1f, 1f, .8f);
    public static Color fitty = new Color(1f, 1f, 1f, .5f);
    public static Color twenty = new Color(1f, 1f, 1f, .2f);

    /// <summary>
    /// Vertical offset between a character's drawn position and its grid point; callers subtract it
    /// before grid lookups.
    /// </summary>
    public static Vector3 CharDiffy = new Vector3(0f, .38f, 0f);

    public static IEnumerator ExecuteAfterDelay(float delay, System.Action axn)
    {
        // WaitForSeconds uses scaled time, so pausing via timeScale also delays the action.
        yield return new WaitForSeconds(delay);
         
        axn();
    }

    public static IEnumerator FadeInColour(GameObject go, Color colour, float speed, float opacity)
    {
        colour.a = 0f;

        // Alpha rises by speed per second from zero. With speed 2 and opacity 0.5, this takes
        // about 0.25 s, and the last step can go slightly past opacity.
        while(colour.a < opacity)
        {
            colour.a += speed * Time.deltaTime;
            go.GetComponent<SpriteRenderer>().color = colour;
            yield return null;
        }
    }  

    public static IEnumerator FadeInColourCB(GameObject go, Color colour, float speed, float opacity, System.Action axn)
    {
        colour.a = 0f;

        while (colour.a < opacity)
        {
            colour.a += speed * Time.deltaTime;
            go.GetComponent<SpriteRenderer>().color = colour;
            yield return null;
        }

        // The callback runs only after the fade reaches the target opacity.
        axn();
    }

    public static IEnumerator FadeOutColour(GameObject go, Color colour)
    { 
        colour.a = 1;
        
        // Fades from fully opaque to transparent over about one second, with the rate fixed at 1
        // per second.
        while(colour.a > 0)
        {
            colour.a -= Time.deltaTime;
            go.GetComponent<SpriteRenderer>().color = colour;
            yield return null;
        }
    }

    public static void PlaySound(AudioClip sound, Vector3 vec)
    {
        // Does nothing when sound is switched off in the saved game data.
        if(DataStorage.gameData.soundOn)
        {
            AudioSource.PlayClipAtPoint(sound, vec);
        }
    }
}
