/*
 * Tests that play the game through a GameScene: they send it pad, tap, click and hold commands,
 * let time pass with Wait, then check the witch's cell, the HUD texts, dialog objects, PlayerPrefs
 * and the messages written to the console. The constructor runs again for every test, clearing
 * PlayerPrefs, capturing the console and building a new scene, so each test starts on level 1 with
 * nothing saved. PlayerPrefs, the console and the active scene are shared by the whole process, so
 * parallel test runs are turned off for the assembly.
 */
using System;
using System.IO;
using DormeRen.WitchMaze;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game as the example joins it, on the shipped maps. Level 1: the witch starts on (5, 5); left
// lie two candies and the map's edge, right the key and a wall, up (y + 1) the way to the door on (9, 8)
// and a pot on (4, 8), down the trap. Below (0, 5): a potion, a gun shot, then a pumpkin on (2, 10); above
// it a closed horizontal gate on (0, 3) and its trigger on (3, 4). Portals: 1 (9, 4) with 2 (7, 2), and
// 3 (6, 0) with 4 (10, 10).
public class GameTests
{
    /// <summary>
    /// Holds everything written to the console after the constructor; tests search it for messages
    /// such as "play Win" or "ad: rewarded".
    /// </summary>
    readonly StringWriter output = new StringWriter();
    readonly GameScene scene;
    WitchMazeGame game => scene.game;
    PlayerController witch => scene.player;
    (int, int) Cell => (witch.cellX, witch.cellY);

    /// <summary>
    /// Prefs are cleared before the scene is built so that the scene sees a first play (the guide
    /// shows) and "Count" starts at zero. The console is redirected first so that level-start
    /// messages such as the music are captured.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        Console.SetOut(output);
        scene = new GameScene();
    }

    // Each press, with time for its slide.
    void Pad(params string[] directions)
    {
        // Run must accept each command. The 1.5 seconds let the slide finish before the next
        // press, since a tap made while she moves gives no move.
        foreach (string direction in directions) {
            Assert.True(scene.Run("pad " + direction));
            scene.Wait(1.5f);
        }
    }

    /// <summary>
    /// Tests count live objects to see pickups removed and then respawned after a death.
    /// </summary>
    static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    [Fact]
    public void SplashFillsTheSliderAndLoadsMainMenuAfterItsValueInSeconds()
    {
        SplashScene splash = GameScene.Splash(3);
        // The slider counts up to the given 3 seconds. After 170 frames it reads 2.8 to 2.9 and no
        // scene is active; 12 more frames pass 3, which loads MainMenu and leaves the slider at
        // exactly 3.
        for (int frame = 0; frame < 170; frame++) Engine.Step(GameScene.FrameTime);
        Assert.Null(SceneManager.GetActiveScene().name);
        Assert.InRange(splash.slider.value, 2.8f, 2.9f);
        for (int frame = 0; frame < 12; frame++) Engine.Step(GameScene.FrameTime);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(3, splash.slider.value);
    }

    [Fact]
    public void LevelStartPlacesTheWitchShowsTextsGuideIntroAndMusicThenZoomsIn()
    {
        // The intro is read before any wait because it is hidden once the zoom from 6 to 5 ends,
        // about 2 seconds in.
        GameObject intro = All<InGameUIController>()[0].intro;
        Assert.Equal((5, 5), Cell);
        Assert.Equal(new[] { "x0", "x0", " 1" }, new[] { game.txtCandies.text, game.txtPotions.text, game.txtLevel.text });
        Assert.True(game.guide.activeSelf && intro.activeSelf);
        Assert.Contains("play Level1Music", output.ToString());
        Assert.Equal(6, Camera.main.orthographicSize);
        scene.Wait(2.1f);
        Assert.Equal(5, Camera.main.orthographicSize);
        Assert.False(intro.activeSelf);
        game.ZoomOut();
        scene.Wait(0.6f);
        Assert.Equal(6, Camera.main.orthographicSize);
        // A second scene, built after this first play, hides the guide.
        Assert.False(new GameScene().game.guide.activeSelf); // the first play only
    }

    [Fact]
    public void TapSlidesAlongTheDominantAxisAndATapToTheRightHidesTheGuide()
    {
        // From (5, 5) the offsets are -1 and +4, so y dominates and she slides up to (5, 8). From
        // there (9, 7) gives +4 and -1, so she moves right to the door on (9, 8), and only that
        // rightward move hides the guide.
        scene.Tap(4, 9);
        scene.Wait(1);
        Assert.Equal((5, 8), Cell);
        Assert.True(game.guide.activeSelf);
        scene.Tap(9, 7);
        scene.Wait(1);
        Assert.Equal((9, 8), Cell);
        Assert.False(game.guide.activeSelf);
    }

    [Fact]
    public void TapsGiveNoMoveOnHerOwnTileWithEqualOffsetsOffThePlaneOrWhileSheMoves()
    {
        // These taps are on her own tile, at equal offsets (2, 2), and off the plane. The tap on
        // (9, 5) comes while the slide to (0, 5) is still running, so it is ignored.
        foreach ((int x, int y) in new[] { (5, 5), (7, 7), (-3, 5) }) {
            scene.Tap(x, y);
            Assert.False(witch.isMoving);
        }
        scene.Tap(0, 5);
        scene.Tap(9, 5);
        scene.Wait(1);
        Assert.Equal((0, 5), Cell);
    }

    [Fact]
    public void PadSlidesTheWitchAndAfterAPressTowardsAWallTapsStillMoveHer()
    {
        // The first press stops at (9, 5), before the wall. The second press meets the wall and
        // gives no move, yet the tap that follows still sends her left to (0, 5).
        Pad("Right");
        Assert.Equal((9, 5), Cell);
        Pad("Right");
        scene.Tap(5, 5);
        scene.Wait(1);
        Assert.Equal((0, 5), Cell);
    }

    [Fact]
    public void SlidingOverCandiesTakesThemAndTheirIconsFlyToTheLabel()
    {
        scene.Run("pad Left");
        scene.Wait(0.2f);
        Assert.Equal(3, All<Image>().Length); // the labels' two icons and a flying copy
        scene.Wait(0.6f);
        Assert.True(game.highLightFx.activeSelf);
        scene.Wait(1);
        Assert.Equal(2, All<Image>().Length);
        Assert.Empty(All<Candy>());
        Assert.Equal("x2", game.txtCandies.text);
        Assert.Contains("play EatCandy", output.ToString());
    }

    [Fact]
    public void TheKeyOpensTheDoorAndTheDoorWithTheKeyCompletesTheLevel()
    {
        // Left takes both candies and Right carries her past the start to the key. Up then reaches
        // the door, and "Level1" stores her 2 candies.
        Pad("Left", "Right");
        Assert.True(All<Door>()[0].isOpen);
        Pad("Up");
        Assert.True(game.completed && game.isPaused && game.gameDialog.activeSelf);
        Assert.True(game.titleCompleted.activeSelf && game.btnNextLevel.activeSelf);
        Assert.False(game.titlePause.activeSelf || game.btnResume.activeSelf || game.btnMoreGame.activeSelf);
        Assert.Equal("x2", game.gameDialog.GetComponent<EndGameDialog>().txtCandies.text);
        Assert.Equal(2, PlayerPrefs.GetInt("Level1"));
        Assert.Contains("play Win", output.ToString());
    }

    [Fact]
    public void TheDoorWithoutTheKeyDoesNothing()
    {
        // Up stops her on (5, 8) and Right reaches the door on (9, 8) with no key; she stops there
        // and the level stays open.
        Pad("Up", "Right");
        Assert.Equal((9, 8), Cell);
        Assert.False(game.completed || game.isPaused || All<Door>()[0].isOpen);
    }

    [Fact]
    public void APotionGivesAChargeThatAnEnemySpendsAndAGunShotDoesNot()
    {
        // The climb from (0, 5) to (0, 10) passes the gun shot but still leaves one charge. The
        // slide right meets the pumpkin on (2, 10), which uses the charge and removes the pumpkin.
        Pad("Left", "Up");
        Assert.Equal((0, 10), Cell);
        Assert.Equal("x1", game.txtPotions.text);
        Assert.True(witch.shield.activeSelf);
        Pad("Right");
        Assert.Equal((3, 10), Cell);
        Assert.Equal("x0", game.txtPotions.text);
        Assert.False(witch.shield.activeSelf);
        Assert.Empty(All<Pumpkin>());
    }

    [Theory]
    [InlineData("Down")] // the trap
    [InlineData("Up", "Left")] // the pot, with no charge
    [InlineData("Left", "Up", "Right", "Left", "Down")] // the gun shot, once the charge is spent
    public void DeathRestartsTheLevelAndTapsMoveHerAfterIt(params string[] moves)
    {
        // The effects are switched on first, so the test can see that the restart switches them
        // off.
        foreach (GameObject fx in new[] { game.pickUpFx, game.iconTrailFx, game.highLightFx }) fx.SetActive(true);
        Pad(moves);
        Assert.Equal((5, 5), Cell);
        Assert.Equal(new[] { "x0", "x0" }, new[] { game.txtCandies.text, game.txtPotions.text });
        Assert.Equal(2, All<Candy>().Length);
        Assert.False(game.pickUpFx.activeSelf || game.iconTrailFx.activeSelf || game.highLightFx.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("Count"));
        scene.Tap(0, 5);
        scene.Wait(1);
        Assert.Equal((0, 5), Cell);
    }

    [Fact]
    public void EveryFourthRestartShowsARewardedAd()
    {
        // Each death adds one to "Count". The fourth death shows the ad and resets the count to 0.
        Pad("Down", "Down", "Down");
        Assert.DoesNotContain("ad: rewarded", output.ToString());
        Pad("Down");
        Assert.Contains("ad: rewarded", output.ToString());
        Assert.Equal(0, PlayerPrefs.GetInt("Count"));
    }

    [Fact]
    public void APortalSendsHerToItsPairAndSheSlidesOnWithoutComingBack()
    {
        // The slide down from (9, 5) enters portal 1 on (9, 4), leaves from (7, 2) and goes on to
        // (7, 0). Left then enters portal 3 on (6, 0), comes out on (10, 10) and slides on to (7,
        // 10).
        Pad("Right", "Down");
        Assert.Equal((7, 0), Cell);
        Pad("Left");
        Assert.Equal((7, 10), Cell);
    }

    [Fact]
    public void AClosedGateStopsTheSlideBeforeItAndItsTriggerSwitchesIt()
    {
        // The closed gate on (0, 3) stops her on (0, 4). Passing the trigger on (3, 4) and coming
        // back switches the gate, so Down then reaches (0, 0).
        Pad("Left", "Down");
        Assert.Equal((0, 4), Cell);
        Pad("Right", "Left", "Down");
        Assert.Equal((0, 0), Cell);
    }

    (int, int)? SlideFrom(int x, int y, Direction direction)
    {
        // She is placed on the cell directly; the search returns null when the first step is
        // already blocked.
        witch.LetMoveTo(x, y);
        TilePos cell = witch.FindLastNeighborEmptyCell(direction);
        return cell == null ? null : (cell.x, cell.y);
    }

    [Fact]
    public void AClosedGateBlocksOnlyMovesAcrossItAndBlockedMovesGiveNoCell()
    {
        // A horizontal gate stops only vertical moves, so a slide to the left reaches it on (0,
        // 3). Once the gate is vertical it stops her on (1, 3), and the slide down from (0, 5)
        // passes it to (0, 0).
        Assert.Equal((0, 3), SlideFrom(2, 3, Direction.Left));
        All<Gate>()[0].isHorizontal = false;
        Assert.Equal((1, 3), SlideFrom(2, 3, Direction.Left));
        Assert.Equal((0, 0), SlideFrom(0, 5, Direction.Down));
        Assert.Null(SlideFrom(9, 5, Direction.Right));
        Assert.False(witch.CanMove(Direction.Right));
        // A blocked move gives (-1, -1) as its no-cell value.
        Assert.Equal(new Vector2(-1, -1), witch.FindLastEmptyCell(Direction.Right));
        Assert.Equal(new Vector2(0, 5), witch.FindLastEmptyCell(Direction.Left)); // the map's edge too
    }

    [Fact]
    public void PauseOpensTheDialogAndStopsInputUntilResume()
    {
        scene.Run("click pause");
        Assert.True(game.isPaused && game.gameDialog.activeSelf && game.titlePause.activeSelf && game.btnResume.activeSelf);
        Assert.False(game.btnPause.activeSelf || game.btnNextLevel.activeSelf);
        Assert.Contains("ad: banner", output.ToString());
        // While the game is paused, neither the tap nor the press moves her.
        scene.Tap(0, 5);
        Pad("Left");
        Assert.Equal((5, 5), Cell);
        scene.Run("click resume");
        scene.Wait(0.5f);
        Assert.False(game.isPaused || game.gameDialog.activeSelf);
        Assert.Contains("ad: hidden", output.ToString());
        Pad("Left");
        Assert.Equal((0, 5), Cell);
    }

    [Fact]
    public void ReplayClosesTheDialogAndRestartsTheLevelAsADeath()
    {
        Pad("Left");
        scene.Run("click pause");
        // Replay undoes the two candies and raises "Count" the same way a death does.
        scene.Run("click replay");
        scene.Wait(0.5f);
        Assert.False(game.gameDialog.activeSelf || game.isPaused);
        Assert.Equal((5, 5), Cell);
        Assert.Equal("x0", game.txtCandies.text);
        Assert.Equal(1, PlayerPrefs.GetInt("Count"));
    }

    [Fact]
    public void NextLevelLoadsTheNextMapAndTheFirstAfterTheLast()
    {
        Pad("Left", "Right", "Up");
        scene.Run("click next");
        Assert.Equal(new[] { " 2", "x0" }, new[] { game.txtLevel.text, game.txtCandies.text });
        Assert.Equal((1, 1), Cell);
        // Level 2 starts on (1, 1) and is finished with no candies. Its Next button brings back
        // level 1 on (5, 5).
        Pad("Up", "Right", "Up");
        Assert.True(game.completed);
        Assert.Equal("x0", game.gameDialog.GetComponent<EndGameDialog>().txtCandies.text);
        scene.Run("click next");
        Assert.Equal(" 1", game.txtLevel.text);
        Assert.Equal((5, 5), Cell);
    }

    [Fact]
    public void LevelSelectClosesTheDialogAndLoadsTheLevelsMap()
    {
        scene.Run("click pause");
        scene.Run("click levels");
        scene.Wait(0.5f);
        Assert.False(game.gameDialog.activeSelf);
        Assert.Equal("LevelsMap", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AfterLevel30TheDialogOffersMoreGamesWhichOpensTheStore()
    {
        // Finishing level 30 shows the more-games button in place of Next.
        game.OnCompletedLevel(30, 0);
        Assert.True(game.btnMoreGame.activeSelf);
        Assert.False(game.btnNextLevel.activeSelf);
        scene.Run("click more");
        Assert.Contains("open https://play.google.com/store/apps/developer", output.ToString());
    }

    [Fact]
    public void HoldingADeletesAllPlayerPrefs()
    {
        // The death sets "Count" to 1. After the hold, both keys are missing and GetInt returns
        // its default of 0.
        Pad("Down");
        scene.Run("hold A");
        Assert.Equal(0, PlayerPrefs.GetInt("Count"));
        Assert.Equal(0, PlayerPrefs.GetInt("isFirstTimePlay"));
    }
}
