/*
 * Handles picking one of three treasure chests. Clicking a chest strips the other two chests'
 * listeners, hides the clicked one, moves the explosion to its spot and rolls a reward. The reward
 * is a new world, a new character or coins, written into DataStorage.gameData, with the matching
 * message kept in msg. The explosion animation plays at once, but saving and showing the message
 * happen in ShowTreasureMsg, which must run after OpenTreasure.
 */
using UnityEngine;
using UnityEngine.UI;

public class Treasure : MonoBehaviour
{
    [SerializeField]
    RectTransform treasure0;
    [SerializeField]
    RectTransform treasure1;
    [SerializeField]
    RectTransform treasure2;
    [SerializeField]
    RectTransform explosion;
    [SerializeField]
    RectTransform coinStack;
    [SerializeField]
    RectTransform unlockedLvl;
    [SerializeField]
    Text treasureMsg;
    [SerializeField]
    AudioClip treasureSound;

    Animator anim;

    string msg;

    void Start()
    {
        anim = GetComponent<Animator>();

        treasure0.GetComponent<Button>().onClick.AddListener(Treasure0);
        treasure1.GetComponent<Button>().onClick.AddListener(Treasure1);
        treasure2.GetComponent<Button>().onClick.AddListener(Treasure2);
    }

    void ShowTreasureMsg()
    {
        GameUtils.PlaySound(treasureSound, transform.position);

        treasureMsg.text = msg;
        DataStorage.SaveData();
        anim.Play("treasureMsg");
    }

    void ReturnGameOveridle()
    {
        UIController.instance.TreasureOpenGameOverActiveIdle();
    }

    void Treasure0()
    {
        RemoveBtnListeners(treasure1, treasure2);
        OpenTreasure(treasure0);
    }

    void Treasure1()
    {
        RemoveBtnListeners(treasure0, treasure2);
        OpenTreasure(treasure1);
    }

    void Treasure2()
    {
        RemoveBtnListeners(treasure0, treasure1);
        OpenTreasure(treasure2);
    }

    void OpenTreasure(RectTransform recTrans)
    {
        explosion.anchoredPosition = recTrans.anchoredPosition;
        recTrans.gameObject.SetActive(false);

        // A roll of 0–4 (half the time) tries a world, 5–8 tries a character, and 9 gives coins;
        // an unlock with nothing left falls back to coins.
        int rand = Random.Range(0, 10);

        if (rand < 5)
        {
            if (DataStorage.gameData.unlockedLvlCount <= WorldData.worldsToUnlock.Length)
            {
                unlockedLvl.anchoredPosition = explosion.anchoredPosition;
                // unlockedLvlCount - 1 indexes worldsToUnlock, and the swatch sprite is loaded by
                // that lower-cased name followed by Swatch.
                Sprite sp = (Sprite)Resources.Load(WorldData.worldsToUnlock[DataStorage.gameData.unlockedLvlCount - 1].ToLower() + "Swatch", typeof(Sprite));
                unlockedLvl.GetComponent<Image>().sprite = sp;
                unlockedLvl.gameObject.SetActive(true);

                string world = null;

                // Only indexes 0 and 1 have a localized name; otherwise world stays null and
                // nothing is appended to the message.
                switch (DataStorage.gameData.unlockedLvlCount - 1)
                {
                    case 0:
                        world = LanguageManager.instance.langDict.jungle;
                        break;
                    case 1:
                        world = LanguageManager.instance.langDict.space;
                        break;
                    default:
                        break;
                }

                msg = LanguageManager.instance.langDict.new_world_unlocked + world;
                DataStorage.gameData.unlockedLvlCount++;
            }
            else
            {
                GiveCoins();
            }
        }
        else if (rand < 9)
        {
            if (DataStorage.gameData.unlockedCharCount <= WorldData.charactersToUnlock.Length)
            {
                // Split with a null separator splits on whitespace. The lower-cased first word
                // joined to the second forms the id, so Two Words becomes twoWords, and each entry
                // needs at least two words.
                string[] charName = WorldData.charactersToUnlock[DataStorage.gameData.unlockedCharCount - 1].Split((char[])null);
                string unlockChar = charName[0].ToLower() + charName[1];
                DataStorage.gameData.unlockedCharList.Add(unlockChar);
                GameObject go = (GameObject)Resources.Load("UI/" + unlockChar, typeof(GameObject));

                GameObject obj = Instantiate(go, Vector3.zero, Quaternion.identity);
                obj.transform.SetParent(treasure0.parent);
                // Places the character over the opened chest by converting the explosion's canvas
                // position to world space.
                obj.transform.position = MoveItem.instance.RevCanvasToWorld(explosion.anchoredPosition);
                obj.transform.localScale = Vector3.one * 1.2f;
                obj.GetComponent<Animator>().SetTrigger("wave");

                string ch = null;

                switch (DataStorage.gameData.unlockedCharCount - 1)
                {
                    case 0:
                        ch = LanguageManager.instance.langDict.black_chicken;
                        break;
                    case 1:
                        ch = LanguageManager.instance.langDict.golden_chicken;
                        break;
                    default:
                        break;
                }

                msg = LanguageManager.instance.langDict.new_character_unlocked + ch;
                DataStorage.gameData.unlockedCharCount++;


            }
            else
            {
                GiveCoins();
            }
        }
        else
        {
            GiveCoins();
        }

        anim.Play("treasureExplosion");
    }

    void GiveCoins()
    {
        coinStack.anchoredPosition = explosion.anchoredPosition;
        coinStack.gameObject.SetActive(true);

        // Integer Random.Range excludes its upper bound, so the reward is 5 to 18 coins.
        int rand = Random.Range(5, 19);
        msg = "+ " + rand + LanguageManager.instance.langDict.coins;
        DataStorage.gameData.totalCoins += rand;
    }

    /// <summary>
    /// The clicked chest keeps its listener but OpenTreasure hides it, so no second chest can be
    /// opened.
    /// </summary>
    void RemoveBtnListeners(RectTransform rec1, RectTransform rec2)
    {
        rec1.GetComponent<Button>().onClick.RemoveAllListeners();
        rec2.GetComponent<Button>().onClick.RemoveAllListeners();
    }
}
