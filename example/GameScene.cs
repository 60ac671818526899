// The engine's part, which Unity would do from the game's scene: builds the game scene in code, with every
// reference that the scripts read (art as blank placeholders), and steps its frames of 1/60 s. The
// example runs its commands through Run; the tests use this class too.
using System;
using System.Collections.Generic;
using System.Globalization;
using DormeRen.WitchMaze;
using FlipWebApps.BeautifulTransitions.Scripts.Transitions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each instance clears the engine before building, so creating a GameScene, or calling Splash,
/// discards the earlier scene's objects, tweens, touches and input, but not PlayerPrefs.
/// </summary>
public class GameScene {
    /// <summary>
    /// Seconds per step, so Wait turns 1 s into 60 steps.
    /// </summary>
    public const float FrameTime = 1 / 60f;
    public readonly WitchMazeGame game;
    public readonly PlayerController player;
    public readonly WitchMazeMapLoader mapLoader;
    /// <summary>
    /// Maps each word of the click command to a game handler; Run looks the word up here, so a name
    /// not in it makes Run return false.
    /// </summary>
    readonly Dictionary<string, Action> buttons;

    public GameScene () {
        // Without this, objects of an earlier scene would still get Update and trigger messages in
        // the new one's steps.
        Engine.Clear ();
        mapLoader = new GameObject ("MapLoader").AddComponent<WitchMazeMapLoader> ();
        X_UniTMX.Map map = mapLoader.GetMap ();
        // The map's middle in world units, with y negated: a 10 by 8 map gives (5, -4, 0), where
        // the camera and the plane are centred.
        Vector3 middle = new Vector3 (map.Width / 2f, -map.Height / 2f, 0);
        new GameObject ("Main Camera").AddComponent<Camera> ().transform.position = new Vector3 (middle.x, middle.y, -10);
        // The tap's ray hits this box under the whole map.
        GameObject plane = new GameObject ("Plane") { layer = LayerMask.NameToLayer ("plane") };
        plane.transform.position = middle;
        // The box spans the whole map and is 0.1 deep, so a ray from any tile's screen point meets
        // its front face.
        plane.AddComponent<BoxCollider> ().size = new Vector3 (map.Width, map.Height, 0.1f);

        GameObject witch = new GameObject ("Witch");
        player = witch.AddComponent<PlayerController> ();
        witch.AddComponent<SpriteRenderer> ();
        witch.AddComponent<BoxCollider2D> ().size = new Vector2 (0.5f, 0.5f);
        // All four facing sprites share one blank sprite.
        player.upSprite = player.downSprite = player.leftSprite = player.rightSprite = new Sprite ();
        player.shield = Hidden ("Shield");

        SoundController sound = new GameObject ("Sound").AddComponent<SoundController> ();
        sound.audioSource = sound.gameObject.AddComponent<AudioSource> ();
        // One clip for each SoundSources name, in the enum's order and named after it, so indexing
        // by the source's number gives that source's clip.
        sound.soundClips = Array.ConvertAll (Enum.GetNames (typeof (SoundController.SoundSources)), Clip);
        sound.bgMusics = new[] { Clip ("Level1Music"), Clip ("Level2Music") };

        game = new GameObject ("Game").AddComponent<WitchMazeGame> ();
        game.soundController = sound;
        game.playerController = player;
        game.canvas = new GameObject ("Canvas").AddComponent<Canvas> ();
        game.txtCandies = Label ("Candies");
        game.txtPotions = Label ("Potions");
        game.txtLevel = Label ("Level");
        // The objects made with Hidden start inactive, so they stay out of view until the game
        // activates them.
        game.gameDialog = Hidden ("Dialog");
        game.gameDialog.AddComponent<EndGameDialog> ().txtCandies = Label ("DialogCandies");
        game.btnResume = Hidden ("Resume");
        game.btnNextLevel = Hidden ("Next");
        game.btnMoreGame = Hidden ("MoreGames");
        game.btnPause = new GameObject ("Pause");
        game.titlePause = Hidden ("PauseTitle");
        game.titleCompleted = Hidden ("CompletedTitle");
        game.guide = Hidden ("Guide");
        game.highLightFx = Hidden ("HighLightFx");
        game.iconTrailFx = Hidden ("IconTrailFx");
        game.pickUpFx = Hidden ("PickUpFx");
        // The icons sit at x 100 and 300, 100 pixels below the screen's top.
        game.candyImgPrefab = Icon ("CandyIcon", 100);
        game.potionImgPrefab = Icon ("PotionIcon", 300);
        new GameObject ("UI").AddComponent<InGameUIController> ().intro = Hidden ("Intro");
        new GameObject ("Transitions").AddComponent<TransitionManager> ();
        new GameObject ("Ads").AddComponent<AdsController> ();

        buttons = new Dictionary<string, Action> {
            ["pause"] = game.OnPauseClick, ["resume"] = game.OnResume, ["replay"] = game.OnClickReplay,
            ["next"] = game.OnClickNextLevel, ["levels"] = game.OnClickLevelSelect, ["more"] = game.OnClickMoreGame
        };
        // One frame runs Awake and Start on every behaviour just added, so the game is set up
        // before the first command arrives.
        Step ();
    }

    static GameObject Hidden (string name) {
        GameObject obj = new GameObject (name);
        obj.SetActive (false);
        return obj;
    }

    static Text Label (string name) {
        return new GameObject (name).AddComponent<Text> ();
    }

    static AudioClip Clip (string name) {
        return new AudioClip { name = name };
    }

    // The label's icon, at the top of the screen.
    static GameObject Icon (string name, float x) {
        GameObject icon = new GameObject (name);
        icon.AddComponent<Image> ();
        icon.transform.position = new Vector3 (x, Screen.height - 100, 0);
        return icon;
    }

    // The splash scene: SplashScene with its Slider.
    public static SplashScene Splash (float value) {
        Engine.Clear ();
        SplashScene splash = new GameObject ("Splash").AddComponent<SplashScene> ();
        splash.slider = new GameObject ("Slider").AddComponent<Slider> ();
        splash.value = value;
        return splash;
    }

    public void Step () {
        Engine.Step (FrameTime);
    }

    public void Wait (float seconds) {
        // The count is rounded: 0.5 s gives 30 steps, and a duration under half a frame gives
        // none.
        for (int i = 0; i < Math.Round (seconds / FrameTime); i++) Step ();
    }

    // A touch pressed and released on the screen point over tile (x, y).
    public void Tap (int x, int y) {
        // Two frames, pressed then released, so the scripts see GetKeyDown in the first and
        // GetKeyUp in the second, both at the centre of tile (x, y).
        foreach (bool pressed in new[] { true, false }) {
            Input.mousePosition = Camera.main.WorldToScreenPoint (mapLoader.GetMap ().TiledPositionToWorldPoint (x + 0.5f, y + 0.5f));
            Input.SetKey (KeyCode.Mouse0, pressed);
            Step ();
        }
    }

    // One command of the example; false for an unknown command or a bad argument.
    public bool Run (string command) {
        // Empty entries are dropped, so extra spaces do no harm; a blank line has no words and
        // falls to the default case.
        string[] words = command.Split (' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.Length > 0 ? words[0] : "") {
            // Tap steps frames itself, so this case returns without the extra step at the end.
            case "tap" when words.Length == 3 && int.TryParse (words[1], out int x) && int.TryParse (words[2], out int y):
                Tap (x, y);
                return true;
            // The direction must match a Direction name exactly, case included, so "left" is
            // refused.
            case "pad" when words.Length == 2 && Enum.IsDefined (typeof (Direction), words[1]):
                game.OnGamePadClick (words[1]);
                break;
            case "click" when words.Length == 2 && buttons.TryGetValue (words[1], out Action click):
                click ();
                break;
            // The key is held for one frame; its release is seen as GetKeyUp in the step that
            // follows the switch.
            case "hold" when words.Length == 2 && words[1] == "A":
                Input.SetKey (KeyCode.A, true);
                Step ();
                Input.SetKey (KeyCode.A, false);
                break;
            // The number is read in the invariant culture, so "0.5" works and "0,5" does not;
            // negative values are refused.
            case "wait" when words.Length == 2 && float.TryParse (words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0:
                Wait (seconds);
                return true;
            case "state" when words.Length == 1:
                Console.WriteLine (State ());
                return true;
            default:
                return false;
        }
        // Only pad, click and hold reach this step, which lets the game react to the call within
        // one frame.
        Step ();
        return true;
    }

    /// <summary>
    /// Before any scene is loaded the active scene's name is null, shown as "-".
    /// </summary>
    public string State () {
        return string.Format ("level{0} candies {1} potions {2} cell {3},{4} paused {5} completed {6} dialog {7} guide {8} scene {9}",
            game.txtLevel.text, game.txtCandies.text, game.txtPotions.text, player.cellX, player.cellY, game.isPaused,
            game.completed, game.gameDialog.activeSelf, game.guide.activeSelf, SceneManager.GetActiveScene ().name ?? "-");
    }
}
