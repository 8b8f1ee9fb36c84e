/*
 * Runs the character store screen. On Start it shows the coin total, mutes its AudioSource when
 * sound is off, and fills the labels from the language dictionary. A shop button opens a confirm
 * panel and records which character was chosen. Confirming then either spends 100 coins, unlocks
 * the character and saves, or plays an insufficient-coins animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class StoreController : MonoBehaviour
{
    [SerializeField]
    Text confirmMsg;
    [SerializeField]
    Text coinText;
    [SerializeField]
    Text store;
    [SerializeField]
    Text whiteBunny;
    [SerializeField]
    Text brownBunny;
    [SerializeField]
    Text nerdBunny;
    [SerializeField]
    Text ok;

    Animator anim;

    string selectedChar;

    void Start()
    {
        SetCoinText();

        anim = GetComponent<Animator>();
        var audioSource = GetComponent<AudioSource>();

        if (!DataStorage.gameData.soundOn)
        {
            audioSource.enabled = false;
        }

        store.text = LanguageManager.instance.langDict.store;
        whiteBunny.text = LanguageManager.instance.langDict.white_bunny;
        brownBunny.text = LanguageManager.instance.langDict.brown_bunny;
        nerdBunny.text = LanguageManager.instance.langDict.nerd_bunny;
        ok.text = LanguageManager.instance.langDict.yes;
    }

    public void CloseConfirmDialog()
    {
        confirmMsg.text = LanguageManager.instance.langDict.purchase_item;
        anim.Play("storeIdle");
    }

    public void OpenConfirmationDialog()
    {
        // The character id is the name of the clicked button's fourth child (index 3), so each
        // shop button needs that child; PurchaseResult reads the id later.
        selectedChar = EventSystem.current.currentSelectedGameObject.transform.GetChild(3).name;

        confirmMsg.text = LanguageManager.instance.langDict.purchase_item;
        anim.Play("storeConfirmPanelIn");
    }

    public void PurchaseResult()
    {
        // Every character costs 100 coins.
        if (DataStorage.gameData.totalCoins >= 100)
        {
            confirmMsg.text = LanguageManager.instance.langDict.item_purchased;
            anim.Play("storeItemPurchased");
            DataStorage.gameData.totalCoins -= 100;
            SetCoinText();
            DataStorage.gameData.unlockedCharList.Add(selectedChar);
            // Saves only after both the coin total and the unlock list have changed.
            DataStorage.SaveData();
        }
        else
        {
            confirmMsg.text = LanguageManager.instance.langDict.insufficient_coins;
            anim.Play("storeInsufficientCoins");
        }
    }

    public void MainMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    void SetCoinText()
    {
        coinText.text = DataStorage.gameData.totalCoins.ToString();
    }
}
