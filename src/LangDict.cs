using System;

/*
 * The game's texts in one language, read from a Resources/Lang JSON file by LanguageManager.
 * Field names match the JSON keys.
 */
[Serializable]
public class LangDict
{
    public string attention;
    public string black_chicken;
    public string brown_bunny;
    public string choose_treasure;
    public string coins;
    public string credits;
    public string dont_show_again;
    public string game_art_and_design;
    public string game_audio;
    public string game_over;
    public string golden_chicken;
    public string how_to_play;
    public string insufficient_coins;
    public string item_purchased;
    public string jungle;
    public string level;
    public string nerd_bunny;
    public string new_character_unlocked;
    public string new_high_score;
    public string new_world_unlocked;
    public string no;
    public string open_treasure;
    public string paused;
    public string purchase_item;
    public string rate;
    public string rate_message;
    public string rotate_blocks;
    public string score;
    public string send_tweet;
    public string settings;
    public string space;
    public string store;
    public string swipe_tutorial;
    public string tutorial1;
    public string tutorial2;
    public string tutorial3;
    public string tutorial4;
    public string tutorial5;
    public string tweet_prompt;
    public string white_bunny;
    public string yes;
}
