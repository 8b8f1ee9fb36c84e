/*
 * Runs the in-game HUD as a scene singleton: it holds the run's score, level, lives, coins and
 * dynamite, rewrites their text fields, and drives one canvas Animator whose named states show the
 * pause, game-over, treasure, damage and tutorial panels. Gameplay code calls the public methods
 * (AddPts, ShowDamage, LevelComplete, the tutorial steps), which also freeze or resume
 * Time.timeScale and switch MoveItem's input on and off. Awake tiles an 8 by 5 grid of background
 * sprites for the current world, and ContinueAfterLevelComplete recycles columns the player has
 * passed to the front. At game over the score goes to SocialFeatures and the run's coins are added
 * to the stored total in DataStorage.
 */
using System;
using System.Collections;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System.Collections.Generic;

public class UIController : MonoBehaviour
{

    [SerializeField] private Text scoreText;
    [SerializeField] private Text levelText;
    [SerializeField] private Text lifeText;
    [SerializeField] private Text coinText;
    [SerializeField] private Text dynamiteText;
    [SerializeField] private Text scoreIncrementerText;
    [SerializeField] private Text highScoreText;
    [SerializeField] private Text tutorialText;

    [SerializeField] private Transform canvasHUD;
    [SerializeField] private Transform rotateBlocksPanel;

    [SerializeField] private RectTransform damageRect;
    [SerializeField] private RectTransform levelTextTitle;

    [SerializeField] private Toggle swipeToggle;

    [SerializeField] private GameObject background;
    [SerializeField] private GameObject treasurePanel;
    [SerializeField] private GameObject tutorialArrow;
    [SerializeField] private GameObject tutorialArrow2;
    [SerializeField] private GameObject ring;

    [SerializeField] private AudioClip gameOverSound;
    [SerializeField] private AudioClip highScoreSound;

    [SerializeField] private Button tweetBackBtn;
    [SerializeField] private Button pauseBtn;

    private AudioSource gameMusic;
    private AudioSource gameOverMusic;

    /// <summary>
    /// Ring of 40 tiles (8 columns by 5 rows) stored column by column, so column c holds indices
    /// c*5 to c*5+4; backgroundIndex points at the first tile of the oldest column.
    /// </summary>
    private GameObject[] backgrounds;

    private Animator canvasAnim;

    private int score;
    private int count;
    private int level;
    private int lives;
    private int coins;
    private int dynamite;
    private int backgroundIndex;

    private RectTransform canvasRect;

    /// <summary>
    /// World position of the top tile of the next column to be placed; it moves one tile width
    /// right for each column placed.
    /// </summary>
    private Vector3 backgroundStartPt;

    private float backgroundXBounds;
    private float backgroundYBounds;

    /// <summary>
    /// Set once the treasure panel has been used; after that the game-over back button goes
    /// straight to the plain idle state.
    /// </summary>
    private bool treasureOpen;

    private static UIController sharedInstance;

    public static UIController instance => sharedInstance;

    public int Level => level;
    public int DynamiteCount => dynamite;

    #region Initializers

    /// <summary>
    /// Makes this instance a singleton, restarts score/levels/lives, instantiates backgrounds for current world.
    /// </summary>
    private void Awake()
    {
        #region Initialize Singleton
        // If there is no instance of this object, this instance will become it.
        if (sharedInstance == null)
        {
            sharedInstance = this;
        }

        if (sharedInstance != this)
        {
            // If an instance already exists, it will be destroyed.
            DestroyImmediate(gameObject);
        }
        #endregion

        // Every panel change in this class is a state played on this Animator, and canvasRect's
        // size drives the world-to-canvas mapping for the damage marker.
        canvasAnim = canvasHUD.GetComponent<Animator>();
        canvasRect = canvasHUD.GetComponent<RectTransform>();

        // Starting run values: level 1, two lives and two dynamite, with no score or coins.
        score = 0;
        level = 1;
        lives = 2;
        coins = 0;
        dynamite = 2;
        SetLevelText();




        // Screen point (0, Screen.height) is the top-left corner of the screen; at depth 1 it
        // becomes the world anchor for the background grid.
        Vector3 bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0,Screen.height,1));

        // The sprite is looked up by the current world's swatch name, so WorldData.index must be a
        // valid index into swatches; the sprite's bounds give the tile size used for all spacing
        // below.
        Sprite spr = (Sprite)Resources.Load(WorldData.swatches[WorldData.index], typeof(Sprite));
        background.GetComponent<SpriteRenderer>().sprite = spr;
        backgroundXBounds = background.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
        backgroundYBounds = background.GetComponent<SpriteRenderer>().sprite.bounds.size.y;


        // Shifts the first tile half a width left and half a height down from that corner.
        backgroundStartPt = bottomLeft + new Vector3(-backgroundXBounds * 0.5f, -backgroundYBounds * 0.5f, 1);


        // Tile (i, j) lands i widths right and j heights down at index i*5+j. For example, i=2 and
        // j=3 gives index 13. The fill stops at 40, so BackgroundIndex does not wrap during it.
        backgrounds = new GameObject[40];

        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                GameObject bg = Instantiate(background, backgroundStartPt + new Vector3(i * backgroundXBounds, -j * backgroundYBounds, 1), Quaternion.identity);
                backgrounds[BackgroundIndex] = bg;
                backgroundIndex++;
            }
        }

        // The next recycled column goes just right of the eighth column; backgroundIndex now
        // equals 40 and wraps to 0 on its next read, which is the first column.
        backgroundStartPt += Vector3.right * 8 * backgroundXBounds;



        // Needs at least two AudioSource components on this object: the first is the game track,
        // the second the game-over track.
        AudioSource[] music = GetComponents<AudioSource>();
        gameMusic = music[0];
        gameOverMusic = music[1];

        // Hack to make tutorial arrow location differ for different iPads. Kind stretchy
        if (Camera.main.aspect > 0.7f)
        {
            // On screens with an aspect ratio above 0.7, the second arrow is raised to world y
            // 1.7.
            Vector3 pos = tutorialArrow2.transform.position;
            pos.y = 1.7f;
            tutorialArrow2.transform.position = pos;
        }

        // Clears the handlers added at runtime, so this one plays settings until GameOver swaps it
        // for ActivateTreasureBtn.
        tweetBackBtn.onClick.RemoveAllListeners();
        tweetBackBtn.onClick.AddListener(() => canvasAnim.Play("settingsIn"));


        // Fix level text location
        if (DataStorage.gameData.lang.Equals("zh_s") || DataStorage.gameData.lang.Equals("zh_t"))
        {
            // For the zh_s and zh_t language codes, the level title and the level number get fixed
            // anchored positions.
            levelTextTitle.anchoredPosition = new Vector2(-70, -47);
            levelText.GetComponent<RectTransform>().anchoredPosition = new Vector2(-115, -47);
        }
    }

    private void Start()
    {

        // Turn off tutorial text
        if (!DataStorage.gameData.showGameTutorial)
        {
            // Without the tutorial, the arrow and the tutorial panel (two parents above
            // tutorialText) are hidden. With it, the pause button stays hidden until TutorialStep5
            // restores it, and the ring starts on the rotate-block position.
            tutorialArrow.SetActive(false);
            tutorialText.transform.parent.parent.gameObject.SetActive(false);
        }
        else
        {
            pauseBtn.gameObject.SetActive(false);
            ring.transform.position = MoveItem.instance.RotateBlockPos();
            tutorialText.text = LanguageManager.instance.langDict.tutorial1;
        }


        // Rating function
        if (DataStorage.gameData.askForRating)
        {
            // The prompt shows only when the counter is exactly 10 or 18 on entering Start. It
            // reuses the tutorial panel: it retitles it through child 0's first child, and
            // activates child 2 to close the panel and child 3 to open a store listing via
            // Application.OpenURL.
            if (DataStorage.gameData.ratingCounter == 10 || DataStorage.gameData.ratingCounter == 18)
            {
                tutorialText.transform.parent.GetChild(0).GetChild(0).GetComponent<Text>().text = LanguageManager.instance.langDict.rate;
                tutorialText.transform.parent.GetChild(2).gameObject.SetActive(true);
                tutorialText.transform.parent.GetChild(2).GetComponent<Button>().onClick.AddListener(() => tutorialText.transform.parent.parent.gameObject.SetActive(false));

                tutorialText.transform.parent.GetChild(3).gameObject.SetActive(true);
                // Accepting turns off further prompts by clearing askForRating.
                tutorialText.transform.parent.GetChild(3).GetComponent<Button>().onClick.AddListener(() => {
                    DataStorage.gameData.askForRating = false;
                    Application.OpenURL("market://details?id=com.briteNex.blockFarm");
                });
                tutorialText.text = LanguageManager.instance.langDict.rate_message;
                tutorialText.transform.parent.parent.gameObject.SetActive(true);
                // The second prompt is the last: at 18, askForRating is cleared whether or not the
                // player accepts.
                if (DataStorage.gameData.ratingCounter == 18)
                {
                    DataStorage.gameData.askForRating = false;
                }
            }

            // Counts each Start while prompts are enabled. Example: a counter of 9 becomes 10
            // here, so the next Start shows the prompt and then moves the counter to 11.
            DataStorage.gameData.ratingCounter++;
            DataStorage.SaveData();
        }
        // End

    }

    /// <summary>
    /// Cycles the backgrounds when player hits checkpoint.
    /// </summary>

    private int BackgroundIndex
    {
        // Wraps backgroundIndex to 0 once it reaches 40, before returning it; callers increment
        // the field themselves after each use.
        get
        {
            if (backgroundIndex >= backgrounds.Length)
            {
                backgroundIndex = 0;
            }
            return backgroundIndex;
        }
    }

    #endregion


    #region Moving bkgrnd to increase effective tile size

    /// <summary>
    /// Recycles whole columns the player has left behind. Each of up to 8 oldest columns whose
    /// right edge is at or left of the threshold has its five tiles moved to the front. Example:
    /// with two columns fully behind the threshold, count ends at 2, the tiles go to
    /// backgroundStartPt and one width to its right, and backgroundStartPt advances two widths.
    /// </summary>
    private void MoveBackgroundTilesForward()
    {
        int count = 0;
        // The threshold sits two node diameters left of the player, so a column is kept until it
        // is at least that far behind.
        float playerPosX = Player.instance.transform.position.x - Grid.instance.NodeDiameter * 2;

        for (; count < 8; ++count)
        {
            // Only the oldest column's first tile is tested; all five tiles in a column share its
            // x.
            if (backgrounds[BackgroundIndex].transform.position.x + backgroundXBounds * 0.5f > playerPosX)
            {
                break;
            }
            for (int j = 0; j < 5; j++)
            {
                // Row j keeps its height offset, and the k-th recycled column (counting from 0)
                // lands k widths right of backgroundStartPt.
                backgrounds[BackgroundIndex].transform.position = backgroundStartPt + new Vector3(count * backgroundXBounds, -j * backgroundYBounds, 1);
                backgroundIndex++;
            }
        }
        // Advanced after the loop by the number of columns moved; if none moved, it stays put.
        backgroundStartPt += Vector3.right * count * backgroundXBounds;
    }

    #endregion

    #region Incrementing Score

    /// <summary>
    /// Applies bonus animation to bonus points.
    /// </summary>
    /// <param name="pts">increments score text to pts.</param>

    public void AddPts(int pts)
    {
        // Shows the increment as "+pts" through the addPts animation, then refreshes the total.
        // Example: AddPts(30) on a score of 120 shows "+30" and then 150.
        score += pts;
        scoreIncrementerText.text = "+" + pts;
        canvasAnim.Play("addPts");
        SetScore();
    }

    #endregion

    #region High Score Controller

    /// <summary>
    /// Fades the text in
    /// </summary>
    IEnumerator FadeInText(GameObject go, float speed)
    {
        // Time.deltaTime is scaled, so time is resumed for the fade. Alpha rises from 0 by speed
        // per second, so speed 0.8 takes about 1.25 s, and time stops again once alpha reaches 1.
        Time.timeScale = 1f;
        Color colour = go.GetComponent<Text>().color;
        colour.a = 0;
        go.GetComponent<Text>().color = colour;
        while (colour.a < 1)
        {
            colour.a += speed * Time.deltaTime;
            go.GetComponent<Text>().color = colour;
            yield return null;
        }
        Time.timeScale = 0;
    }

    #endregion

    #region Controls Pause Menu PanelFade + GameObject on/off

    public void PausePanelIn()
    {
        PauseGame();
        canvasAnim.Play("pauseMenuFadeIn");
    }
    public void PauseMenuIdle()
    {
        canvasAnim.Play("pauseMenuIdle");
    }

    public void PausePanelOut()
    {
        canvasAnim.Play("pauseMenuFadeOut");
        UnpauseGame();
        // The fade-out plays and time and input resume at once; 0.8 s later the dynamite counter
        // reappears and the canvas returns to idle.
        StartCoroutine(GameUtils.ExecuteAfterDelay(0.8f, () =>
        {
            DynTextState(true);
            canvasAnim.Play("canvasIdle");
        }));
    }

    #endregion

    #region Game Over + Post/Tweet

    public void GameOver()
    {
        // Hides the dynamite counter and blocks input before the game-over sequence starts.
        DynTextState(false);

        MoveItem.instance.DeactivateInputItems();

        // With sound on, the game track fades down in 0.2 steps while the game-over track fades up
        // toward 0.7 in 0.1 steps, both as coroutines.
        if (DataStorage.gameData.soundOn)
        {
            StartCoroutine(FadeMusic(gameMusic, gameMusic.volume, 0f, -0.2f));
            StartCoroutine(FadeMusic(gameOverMusic, 0, 0.7f, 0.1f));
        }

        // Time stops 3 seconds after game over begins.
        StartCoroutine(GameUtils.ExecuteAfterDelay(3, () => { Time.timeScale = 0; }));

        GameUtils.PlaySound(gameOverSound, transform.position);

        canvasAnim.Play("gameOverFadeIn");

        // From here on, the back button goes to ActivateTreasureBtn instead of the settings panel.
        tweetBackBtn.onClick.RemoveAllListeners();
        tweetBackBtn.onClick.AddListener(ActivateTreasureBtn);


        string id = null;
        double prog = 0;

        // The tier is the smallest of 1000, 2000, 5000 and 8000 that is at or above the score,
        // else 10000, and progress is score divided by that tier. Example: 3500 falls in the 5000
        // tier with progress 0.7; 12000 uses the 10000 tier with progress 1.2.
        if (score <= 1000)
        {
            prog = score / 1000d;
            id = GPGSIds.achievement_1000_points;
        }
        else if (score <= 2000)
        {
            prog = score / 2000d;
            id = GPGSIds.achievement_2000_points;
        }
        else if (score <= 5000)
        {
            prog = score / 5000d;
            id = GPGSIds.achievement_5000_points;
        }
        else if (score <= 8000)
        {
            prog = score / 8000d;
            id = GPGSIds.achievement_8000_points;
        }
        else
        {
            prog = score / 10000d;
            id = GPGSIds.achievement_10000_points;
        }

        // The final score goes to the points leaderboard and the chosen achievement, and the coins
        // collected this run are added to the stored total before saving.
        SocialFeatures.ReportLeaderboard(score, GPGSIds.leaderboard_block_farm_points_leaders);
        SocialFeatures.ReportAchievement(id, prog);

        DataStorage.gameData.totalCoins += coins;
        DataStorage.SaveData();
    }

    private void ActivateTreasureBtn()
    {
        // Until the treasure panel has been used, returning shows the idle state with the
        // treasure; once TreasureOpenGameOverActiveIdle sets treasureOpen, it shows the plain idle
        // state.
        if (!treasureOpen)
        {
            canvasAnim.Play("gameOverActiveIdleTreasure");
        }
        else
        {
            canvasAnim.Play("gameOverActiveIdle");
        }
    }

    public void OpenTreasurePanel()
    {
        canvasAnim.Play("treasurePanelActive");
    }

    public void TreasureOpenGameOverActiveIdle()
    {
        treasureOpen = true;
        canvasAnim.Play("gameOverActiveIdle");
    }

    /// <summary>
    /// Steps the volume every 0.3 s from start toward end by interval; a negative interval counts
    /// down and a positive one counts up. The volume is written before each step, so the last value
    /// written is the last one that had not yet passed end, not end itself.
    /// </summary>
    IEnumerator FadeMusic(AudioSource aS, float start, float end, float interval)
    {
        // Targets above 0.5 enable the source before fading up; a target of about 0 disables it
        // once the loop ends.
        if(end > 0.5f)
        {
            aS.enabled = true;
        }

        while (interval < 0f ? start > end : start < end)
        {
            yield return new WaitForSeconds(.3f);
            aS.volume = start;
            start += interval;
        }
        if(Mathf.Approximately(0, end))
        {
            aS.enabled = false;
        }
    }

    private void CheckHighScore()
    {
        // Only a score above the stored high score is announced, faded in, saved and played with
        // the high-score sound.
        if (score > DataStorage.gameData.highScore)
        {
            highScoreText.text = "New high score!\n" + score;
            highScoreText.gameObject.SetActive(true);
            StartCoroutine(FadeInText(highScoreText.gameObject, .8f));
            DataStorage.gameData.highScore = score;
            DataStorage.SaveData();
            GameUtils.PlaySound(highScoreSound, highScoreText.transform.position);
        }
    }

    #endregion

    #region Level Transitions

    /// <summary>
    /// Toggle pausing
    /// </summary>

    private void UnpauseGame()
    {
        // Resumes time and input; showing the dynamite counter again is left to the caller.
        Time.timeScale = 1f;
        MoveItem.instance.ReactivateInputItems(false);
    }

    private void PauseGame()
    {
        // Hides the dynamite counter, stops scaled time and blocks input; each caller restores the
        // counter after UnpauseGame.
        DynTextState(false);
        Time.timeScale = 0f;
        MoveItem.instance.DeactivateInputItems();
    }

    public void LevelComplete()
    {
        MoveItem.instance.DeactivateInputItems();

        // The bonus is ten points per level, e.g. 30 on level 3; input stays off until
        // ContinueAfterLevelComplete.
        AddPts(level * 10);
        DynTextState(false);
    }

    public void ContinueAfterLevelComplete()
    {
        // Re-enables input, advances the level and its text, shows the dynamite counter, then
        // recycles the background columns the player has passed.
        MoveItem.instance.ReactivateInputItems(true);
        level++;
        SetLevelText();
        DynTextState(true);
        MoveBackgroundTilesForward();
    }

    #endregion

    #region Tutorial Panels

    public void SwipeTutorial()
    {
        PauseGame();
        canvasAnim.Play("canvasSwipeTutorial");
    }

    public void CloseSwipeTutorial()
    {
        // A checked toggle stores that the swipe tutorial should not show again; closing resumes
        // play either way.
        if (swipeToggle.isOn)
        {
            DataStorage.gameData.showSwipeTutorial = false;
            DataStorage.SaveData();
        }

        UnpauseGame();
        DynTextState(true);
        canvasAnim.Play("canvasIdle");
    }

    public void CloseRotateBlocksPanel()
    {
        rotateBlocksPanel.gameObject.SetActive(false);
        ring.SetActive(false);
        tutorialArrow2.SetActive(false);
    }

    #endregion

    #region Item Collection / Logic

    public void AddLife()
    {
        // Each pickup (life, coin or dynamite) also scores 20 points.
        lives++;
        AddPts(20);
        SetLifeText();
    }

    private void RemoveLife()
    {
        lives--;
        SetLifeText();
    }

    public void AddCoins()
    {
        coins++;
        AddPts(20);
        SetCoinText();
    }

    public void ShowDamage(Vector3 vec)
    {
        // The marker is placed at the hit's world position converted to canvas coordinates.
        damageRect.anchoredPosition = WorldToCanvasPt(vec);
        damageRect.gameObject.SetActive(true);
        canvasAnim.Play("playerDamage");

        RemoveLife();
        // Lives start at 2, so without life pickups the second hit ends the game; otherwise the
        // marker hides and the canvas returns to idle after 1.5 s.
        if (lives == 0)
        {
            GameOver();
        }
        else
        {
            RestoreIdleAfterDelay(damageRect);
        }
    }

    public void AddDynamite()
    {
        dynamite++;
        AddPts(20);
        // MoveItem.ActivateDynamite is called on every pickup, not only the first.
        MoveItem.instance.ActivateDynamite();
        SetDynamiteText();
    }

    public void RemoveDynamite()
    {
        dynamite--;
        SetDynamiteText();
    }

    #endregion


    #region Tutorial Science

    public void TutorialStep1(Vector3 pos)
    {
        tutorialArrow.transform.position = pos;
    }

    public void TutorialStep2(Vector3 pos)
    {
        // The arrow glides to the new spot at 1 unit per second, while the ring appears just above
        // the food item and the second arrow one unit above the ring.
        StartCoroutine(LerpObj(tutorialArrow, pos, 1));

        ring.transform.position = MoveItem.instance.FoodPos + Vector3.up * .15f;
        ring.SetActive(true);
        tutorialArrow2.transform.position = ring.transform.position + Vector3.up;
        tutorialArrow2.SetActive(true);
        tutorialText.text = LanguageManager.instance.langDict.tutorial2;
    }

    public void TutorialStep3(Vector3 pos)
    {
        StartCoroutine(LerpObj(tutorialArrow, pos, 1));
        Vector3 destPos = MoveItem.instance.DynPos;
        // At speed 100 the second arrow arrives almost at once, while the first arrow and the ring
        // move at 1 unit per second.
        StartCoroutine(LerpObj(tutorialArrow2, destPos + Vector3.up, 100));

        StartCoroutine(LerpObj(ring, destPos, 1));
        tutorialText.text = LanguageManager.instance.langDict.tutorial3;
    }

    public void TutorialStep4(Vector3 pos)
    {
        StartCoroutine(LerpObj(tutorialArrow, pos, 1));

        Vector3 destPos = MoveItem.instance.FoodPos + Vector3.up * .15f;
        StartCoroutine(LerpObj(tutorialArrow2, destPos + Vector3.up, 1));

        StartCoroutine(LerpObj(ring, destPos, 1));
        tutorialText.text = LanguageManager.instance.langDict.tutorial4;
    }

    public void TutorialStep5()
    {
        tutorialText.text = LanguageManager.instance.langDict.tutorial5;
        tutorialArrow.SetActive(false);
        tutorialArrow2.SetActive(false);
        ring.SetActive(false);

        // After 5 s the tutorial panel closes, the pause button returns and data is saved; 3 s
        // after that, the rotate-blocks panel opens with the ring and arrow on the rotate block.
        StartCoroutine(GameUtils.ExecuteAfterDelay(5, () =>
         {
             tutorialText.transform.parent.parent.gameObject.SetActive(false);
             pauseBtn.gameObject.SetActive(true);

             DataStorage.SaveData();
             StartCoroutine(GameUtils.ExecuteAfterDelay(3, () =>
             {
                 rotateBlocksPanel.GetChild(0).GetComponent<Text>().text = LanguageManager.instance.langDict.attention;
                 rotateBlocksPanel.GetChild(1).GetComponent<Text>().text = LanguageManager.instance.langDict.rotate_blocks;
                 rotateBlocksPanel.gameObject.SetActive(true);
                 ring.transform.position = MoveItem.instance.RotateBlockPos();
                 ring.SetActive(true);
                 tutorialArrow2.transform.position = ring.transform.position + Vector3.up;
                 tutorialArrow2.SetActive(true);
             }));
         }));
        // Cleared right away, before the delayed SaveData runs, so that save records the tutorial
        // as finished.
        DataStorage.gameData.showGameTutorial = false;
    }

    public void RotateBlocks()
    {
        MoveItem.instance.RotateBlocks();
    }



    IEnumerator LerpObj(GameObject go, Vector3 dest, float speed)
    {
        // MoveTowards returns the exact destination once it is within one step, which ends the
        // loop; because speed is in units per second of scaled time, the object does not move
        // while Time.timeScale is 0.
        while (go.transform.position != dest)
        {
            go.transform.position = Vector3.MoveTowards(go.transform.position, dest, speed * Time.deltaTime);
            yield return null;
        }
    }

    #endregion


    #region HUD/Ui conveniences

    private void CanvasIdle()
    {
        canvasAnim.Play("canvasIdle");
    }

    private void DynTextState(bool state)
    {
        dynamiteText.gameObject.SetActive(state);
    }

    private void SetScore()
    {
        scoreText.text = score.ToString();
    }

    private void SetLevelText()
    {
        levelText.text = level.ToString();
    }

    private void SetLifeText()
    {
        lifeText.text = "x" + lives;
    }

    private void SetCoinText()
    {
        coinText.text = "x" + coins;
    }

    private void SetDynamiteText()
    {
        dynamiteText.text = dynamite.ToString();
    }


    private void RestoreIdleAfterDelay(RectTransform rect)
    {
        // Hides the given marker and returns the canvas to idle 1.5 s later.
        StartCoroutine(GameUtils.ExecuteAfterDelay(1.5f, () =>
        {
            rect.gameObject.SetActive(false);
            canvasAnim.Play("canvasIdle");
        }));
    }

    private Vector3 WorldToCanvasPt(Vector3 vec)
    {
        // Viewport coordinates run from 0 to 1; scaling by the canvas size and subtracting half
        // gives a position measured from the canvas center. Example: width 1080 and viewport x
        // 0.75 give 810 - 540 = 270.
        Vector3 viewportPt = Camera.main.WorldToViewportPoint(vec);

        return new Vector2(viewportPt.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                            viewportPt.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
    }
    #endregion

}
