using UnityEngine;

/*
 * Loads the text for the saved language (English by default) from Resources/Lang into langDict.
 * One instance lives across scene loads.
 */
public class LanguageManager : MonoBehaviour
{
    static LanguageManager diz;

    public static LanguageManager instance
    {
        get
        {
            return diz;
        }
    }

    public LangDict langDict;

    void Awake()
    {
        if (diz == null)
        {
            diz = this;
            DontDestroyOnLoad(gameObject);
        }

        if (diz != this)
        {
            DestroyImmediate(gameObject);
            return;
        }

        DataStorage.LoadData();

        if (string.IsNullOrEmpty(DataStorage.gameData.lang))
        {
            DataStorage.gameData.lang = "en";
        }

        TextAsset file = (TextAsset)Resources.Load("Lang/" + DataStorage.gameData.lang, typeof(TextAsset));
        langDict = JsonUtility.FromJson<LangDict>(file.text);
    }
}
