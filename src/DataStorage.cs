using System;
using System.IO;
using UnityEngine;

public static class DataStorage
{
    public static GameData gameData = new GameData(); // all player data stored here

    public static string GAME_DATA = "/gameData.dalririx"; // file name for game data

    // write game data to a file
    public static void SaveData()
    {
        File.WriteAllText(Application.persistentDataPath + GAME_DATA, JsonUtility.ToJson(gameData));
    }

    // load game data from file
    public static void LoadData()
    {
        if (File.Exists(Application.persistentDataPath + GAME_DATA))
        {
            string json = File.ReadAllText(Application.persistentDataPath + GAME_DATA);

            try
            {
                GameData loaded = JsonUtility.FromJson<GameData>(json);

                if (loaded != null)
                {
                    gameData = loaded;
                }
            }
            catch (ArgumentException)
            {
            }
        }
    }

    // delete data file from storage
    public static void DeleteFile()
    {
        File.Delete(Application.persistentDataPath + GAME_DATA);
    }
}
