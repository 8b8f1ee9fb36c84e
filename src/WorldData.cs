using UnityEngine;
using UnityEngine.UI;

public static class WorldData {

    // Used to indicate whether or not crates are destroyable/destroyable
    public static string[] crates = { "crate", "rock", "rock" };

    // Using these to create the map at run time
    public static string[] flatTiles = { "regFT", "jungleFT", "spaceFT" };

    // Using these for level load cutscene
    public static string[] swatches = { "regSwatch", "jungleSwatch", "spaceSwatch" };

    // For chests to open
    public static string[] worldsToUnlock = { "Jungle", "Space" };

    // For chests to open
    public static string[] charactersToUnlock = { "Black Chicken", "Golden Chicken" };

    // For jungle and space level crates have unique colours.
    public static Color[] crateColour = { Color.white, new Color(0.59f, 0.96f, 0.37f, 1f), Color.white };

    // Colours of the worlds
    public static Color[] origColours = { new Color(0.886f, 0.843f, 0.674f), new Color(0.69f, 0.49f, 0.27f, 1f), Color.white };

    // Dark versions for player tile trails
    public static Color[] darkColours = { new Color(0.83f, 0.78f, 0.596f), new Color(0.57f, 0.4f, 0.22f, 1f), new Color(0.9f, 0.9f, 0.9f, 1f) };

    // Keeps track of which world we are on
    public static int index = 0;

}
