/*
 * Copies localized strings from LanguageManager's dictionary into the game scene's UI Text fields.
 * Start runs it once, and because it is public it can run again to relabel the UI after the
 * language changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameLang : MonoBehaviour
{
    [SerializeField]
    private Text score, level, paused, settings, credits, game_art_and_design, game_audio, how_to_play, tutorial1,
                    yes, no, game_over, new_high_score, open_treasure, choose_treasure, treasureMsg, tweet_prompt, send_tweet, attention, swipeTutorial, dont_show_again;

    private void Start()
    {
        SetGameLocalization();
    }

    /// <summary>
    /// Needs LanguageManager.instance and its langDict to be ready, and every Text assigned here
    /// must be set in the inspector. Text fields not listed below keep whatever text they already
    /// have.
    /// </summary>
    public void SetGameLocalization()
    {
        score.text = LanguageManager.instance.langDict.score;
        level.text = LanguageManager.instance.langDict.level;
        paused.text = LanguageManager.instance.langDict.paused;
        settings.text = LanguageManager.instance.langDict.settings;
        credits.text = LanguageManager.instance.langDict.credits;
        game_art_and_design.text = LanguageManager.instance.langDict.game_art_and_design;
        game_audio.text = LanguageManager.instance.langDict.game_audio;
        how_to_play.text = LanguageManager.instance.langDict.how_to_play;
        yes.text = LanguageManager.instance.langDict.yes;
        no.text = LanguageManager.instance.langDict.no;
        game_over.text = LanguageManager.instance.langDict.game_over;
        new_high_score.text = LanguageManager.instance.langDict.new_high_score;
        open_treasure.text = LanguageManager.instance.langDict.open_treasure;
        choose_treasure.text = LanguageManager.instance.langDict.choose_treasure;
        tweet_prompt.text = LanguageManager.instance.langDict.tweet_prompt;
        send_tweet.text = LanguageManager.instance.langDict.send_tweet;
        attention.text = LanguageManager.instance.langDict.attention;
        // Here the field name and the dictionary key differ: swipeTutorial is read from
        // swipe_tutorial.
        swipeTutorial.text = LanguageManager.instance.langDict.swipe_tutorial;
        dont_show_again.text = LanguageManager.instance.langDict.dont_show_again;
    }
}
