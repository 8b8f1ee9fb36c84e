using System;
using System.Collections.Generic;

[Serializable] // the following class will be used in serialization and deserialization

public class GameData
{
    public int highScore = 0, totalCoins = 0, ratingCounter = 0; // game stats

    public string lang;

    public bool showGameTutorial = true,
                showSwipeTutorial = true,
                soundOn = true,
                askForRating = true;

    public int unlockedLvlCount = 1,
               unlockedCharCount = 1;

    public string currentChar = "Chicken";

    public List<string> unlockedCharList = new List<string>();
}
