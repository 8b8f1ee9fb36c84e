/*
 * Covers what follows play on a board: enemies from level 6, game over through lost lives or a
 * full board, chests, the rating prompt and the Store scene. Scenes are started with Play.Start,
 * game over is reached through NoRoomLeft or enemy contact, and results are read from the data
 * file through Saved or from labels in the host's view. Starting a new host on
 * Application.persistentDataPath carries one game's saved coins and high score into the next
 * scene.
 */
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

// Enemies, game over, treasure, the rating prompt and the Store, through the host's scenes and commands.
public class MoreJobsTests
{
    [Theory]
    [InlineData(3)] // a walker
    [InlineData(1)] // a ground monster
    public void FromLevelSixEnemiesAppearWanderAndCostLivesUntilTheGameIsOver(int seed)
    {
        Host host = Start(TutorialDone, seed);
        host.Commands("wait 1");
        // Level 5 plus one walk-out gives level 6; eight drops of unreachable food count as moves,
        // and 7.5 s later exactly one enemy is active.
        Set(UI, "level", 5);
        WalkOut(host);
        Assert.Equal(6, UI.Level);
        RandomGridPosition board = Grid.instance.randomGridPosition;
        // Food on a free cell the walled-in chicken cannot reach is a move that leaves it where it is.
        Node away = Grid.instance.nodeGrid.Cast<Node>().First(n => n.gridX > 5 && Grid.instance.Contains(n.gridX, n.gridY));
        for (int move = 0; move < 8; move++)
        {
            host.Commands(Drop(Food, away.gridX, away.gridY), "wait 0.1");
        }
        host.Commands("wait 7.5");

        GameObject enemy = board.activeEnemies.Single();
        Node first = Grid.instance.NodeFromWorldPoint(enemy.transform.position - GameUtils.CharDiffy);
        // A walker, which has an Enemy component, must leave its first node within 12 s; otherwise
        // the ground monster blocks its node and, sampled 40 times at 0.5 s, shows its pop-up
        // state 2 to 12 times.
        if (enemy.GetComponent<Enemy>() != null)
        {
            host.Commands("wait 12");
            Assert.NotSame(first, Grid.instance.NodeFromWorldPoint(enemy.transform.position - GameUtils.CharDiffy));
        }
        else
        {
            Assert.False(first.walkable);
            int pops = 0;
            for (int i = 0; i < 40; i++)
            {
                host.Commands("wait 0.5");
                pops += enemy.GetComponent<Animator>().state == "groundMonsterPopUp" ? 1 : 0;
            }
            Assert.InRange(pops, 2, 12);
        }

        // Putting the enemy on the chicken takes lives from 2 to 1, shows the player's child 1 and
        // clears canTakeDamage, which is set again within 4 s.
        enemy.transform.position = Player.instance.transform.position;
        host.Commands("wait 0.1");
        Assert.Contains("lives x1", host.View());
        Assert.False(Get<bool>(Player.instance, "canTakeDamage"));
        Assert.True(Player.instance.transform.GetChild(1).gameObject.activeSelf);
        host.Commands("wait 4");
        Assert.True(Get<bool>(Player.instance, "canTakeDamage"));

        // The enemy is moved 3 units away for a step and then back: the second hit takes the last
        // life and opens the game over canvas.
        enemy.transform.position = Player.instance.transform.position + Vector3.right * 3;
        host.Commands("wait 0.1");
        enemy.transform.position = Player.instance.transform.position;
        host.Commands("wait 0.1");
        Assert.Contains("lives x0", host.View());
        Assert.Equal("gameOverFadeIn", Canvas);
    }

    [Fact]
    public void WhenNothingFitsTheGameIsOverAndItsScoreAndCoinsAreBanked()
    {
        // Starting from a high score of 5 and 7 coins, a pool 1 item gives a coin and the score
        // reaches 20 before the board is filled.
        Host host = Start(new GameData { showGameTutorial = false, highScore = 5, totalCoins = 7 });
        host.Commands("wait 1");
        Fetch(host, 1);
        NoRoomLeft(host);

        Assert.Equal("gameOverFadeIn", Canvas);
        Assert.False(Food.activeInHierarchy);
        Assert.All(MoveItem.instance.currentGameObjs.Values, p => Assert.False(p.activeInHierarchy));
        host.Commands("wait 1.5");
        // 20 beats 5, so the active highScore label shows the new record, and the file holds 20
        // and 7 + 1 = 8 coins.
        Assert.Equal("New high score!\n20", Engine.Objects.Single(o => o.name == "highScore" && o.activeInHierarchy).GetComponent<Text>().text);
        Assert.Equal(20, Saved().highScore);
        Assert.Equal(8, Saved().totalCoins);
        // Social reports the score to the leaderboard and 20 of 1000 points, that is 2%, to the
        // achievement.
        Assert.Equal(new[] { "score 20 to " + GPGSIds.leaderboard_block_farm_points_leaders, "progress 2% to " + GPGSIds.achievement_1000_points }, Social.reports);

        // A Store scene loaded on the same folder shows the 8 banked coins.
        new Host(1, Application.persistentDataPath).Load("Store");
        Assert.Equal("8", Engine.Objects.Single(o => o.name == "coins").GetComponent<Text>().text);

        // A second run on the same folder ends with a score under 20, so the plain game over text
        // shows and the saved high score stays 20.
        host = Start(data: Application.persistentDataPath);
        host.Commands("wait 1");
        NoRoomLeft(host);
        host.Commands("wait 1.5");
        Assert.Contains("gameOverPanel: gameOver: " + LanguageManager.instance.langDict.game_over, host.View());
        Assert.DoesNotContain(LanguageManager.instance.langDict.new_high_score, host.View());
        Assert.Equal(20, Saved().highScore);
    }

    [Fact]
    public void AChestGivesAWorldACharacterOrCoinsAndTheOthersStopAnswering()
    {
        // Seed 2; the branch follows the saved counts after chest1 opens: a second world, a second
        // character, or otherwise 5 to 18 coins added to the starting 0.
        Host host = Start(TutorialDone, seed: 2);
        host.Commands("wait 1");
        NoRoomLeft(host);
        host.Commands("wait 1.5", "click openTreasure", "click chest1", "wait 3");

        GameData saved = Saved();
        LangDict text = LanguageManager.instance.langDict;
        string message = Engine.Objects.Single(o => o.name == "treasureMessage").GetComponent<Text>().text;
        if (saved.unlockedLvlCount == 2)
        {
            Assert.Equal(text.new_world_unlocked + text.jungle, message);
        }
        else if (saved.unlockedCharCount == 2)
        {
            Assert.Equal(text.new_character_unlocked + text.black_chicken, message);
            Assert.Equal(new[] { "blackChicken" }, saved.unlockedCharList);
        }
        else
        {
            Assert.InRange(saved.totalCoins, 5, 18);
            Assert.Equal("+ " + saved.totalCoins + text.coins, message);
        }
        Assert.Equal("gameOverActiveIdle", Canvas);

        // Clicking another chest afterwards changes neither the message nor any saved field.
        host.Commands("click chest0", "wait 3");
        Assert.Equal(message, Engine.Objects.Single(o => o.name == "treasureMessage").GetComponent<Text>().text);
        Assert.Equal(JsonUtility.ToJson(saved), JsonUtility.ToJson(Saved()));
    }

    [Fact]
    public void ChestsGiveCoinsOnceEveryWorldAndCharacterIsUnlocked()
    {
        // With 3 worlds and 3 characters unlocked, seeds 1 to 4 open chests 1, 2, 0 and 1, and
        // each must give coins only.
        for (int seed = 1; seed <= 4; seed++)
        {
            Host host = Start(new GameData { showGameTutorial = false, unlockedLvlCount = 3, unlockedCharCount = 3 }, seed);
            host.Commands("wait 1");
            NoRoomLeft(host);
            host.Commands("wait 1.5", "click openTreasure", "click chest" + (seed % 3), "wait 3");
            Assert.InRange(Saved().totalCoins, 5, 18);
            Assert.Equal(3, Saved().unlockedLvlCount);
            Assert.Empty(Saved().unlockedCharList);
        }
    }

    [Fact]
    public void TheTenthStartAsksForARatingAndItsButtonOpensTheStorePage()
    {
        // Every start raises ratingCounter by one; the start that finds 10 shows the rate prompt
        // in the tutorial panel, and the one that finds 11 leaves the panel inactive.
        Host host = Start(new GameData { showGameTutorial = false, ratingCounter = 10 });
        Assert.Equal(11, Saved().ratingCounter);
        Assert.Contains("tutorialPanel: title: " + LanguageManager.instance.langDict.rate + " | tutorialText: " + LanguageManager.instance.langDict.rate_message, host.View());

        // rate records exactly one opened URL, and tutorialClose hides the panel.
        host.Commands("click rate");
        Assert.Equal(new[] { "market://details?id=com.briteNex.blockFarm" }, Application.openedURLs);
        host.Commands("click tutorialClose");
        Assert.DoesNotContain("tutorialPanel", host.View());

        Start(new GameData { showGameTutorial = false, ratingCounter = 11 });
        Assert.Equal(12, Saved().ratingCounter);
        Assert.False(Engine.Objects.Single(o => o.name == "tutorialPanel").activeSelf);
    }

    [Fact]
    public void TheStoreSellsACharacterForAHundredCoinsAndGoesBackToTheMenu()
    {
        // 250 coins buy Brown Bunny for 100, leaving 150 in both the file and the label; close
        // returns the store to idle, and back loads MainMenu.
        Host host = Start(new GameData { totalCoins = 250 }, scene: "Store");
        Assert.Contains("Store: coins 250 | White Bunny, Brown Bunny, Nerd Bunny", host.View());

        host.Commands("click buy_brownBunny");
        Assert.Contains("store: storeConfirmPanelIn", host.View());
        host.Commands("click confirm");
        Assert.Equal(150, Saved().totalCoins);
        Assert.Equal(new[] { "brownBunny" }, Saved().unlockedCharList);
        Assert.Contains("coins 150", host.View());
        Assert.Contains("confirm: " + LanguageManager.instance.langDict.item_purchased, host.View());

        host.Commands("click close");
        Assert.Contains("store: storeIdle", host.View());
        host.Commands("click back");
        Assert.Equal("MainMenu", host.scene);
        Assert.Contains("an empty scene", host.View());
    }

    [Fact]
    public void APurchaseWithTooFewCoinsChangesNothing()
    {
        // 99 coins are one short of 100: the insufficient state shows, and the coins and
        // characters held in memory stay unchanged.
        Host host = Start(new GameData { totalCoins = 99 }, scene: "Store");
        host.Commands("click buy_nerdBunny", "click confirm");
        Assert.Contains("store: storeInsufficientCoins", host.View());
        Assert.Contains("confirm: " + LanguageManager.instance.langDict.insufficient_coins, host.View());
        Assert.Equal(99, DataStorage.gameData.totalCoins);
        Assert.Empty(DataStorage.gameData.unlockedCharList);
    }
}
