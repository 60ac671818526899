/*
 * Runs one play session. It holds the started, completed and isPaused flags that PlayerController
 * checks before taking input, and starts, restarts and advances levels through the map loader.
 * Deaths reach LetFinish, which restarts the level and shows a rewarded ad every fourth restart.
 * The pause and level-complete screens share one dialog animated with LeanTween, pickups update
 * HUD counters while an icon copy flies from the player, and DOTween eases the camera between two
 * orthographic sizes.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Plugins.SmartLevelsMap.Scripts;
using DG.Tweening;
using FlipWebApps.BeautifulTransitions.Scripts.Transitions;
using DormeRen.WitchMaze;

public class WitchMazeGame : MonoBehaviour {
	public bool completed = false;
	public bool started = false;
	public bool isPaused = false;
    /// <summary>
    /// Found in Start; shows a banner with the dialog and hides ads when it is dismissed.
    /// </summary>
    AdsController ads;

    public SoundController soundController;
	public PlayerController playerController;
	public WitchMazeMapLoader mapLoader;

	[Header ("UI")]
	public Canvas canvas;
    public InGameUIController uiController;
    public GameObject gameDialog;
    public GameObject btnResume;
    public GameObject btnNextLevel;
    public GameObject btnMoreGame;
    public GameObject btnPause;
    public GameObject titlePause;
    public GameObject titleCompleted;

	int score;
	public GameObject guide;
	public Text txtCandies;
	public Text txtPotions;
    public Text txtLevel;
	public GameObject candyImgPrefab;
	private Image candyImgTween;
	public GameObject potionImgPrefab;
	private Image potionImgTween;

    [Header ("Fx")]
    public GameObject highLightFx;
    public GameObject iconTrailFx;
    public GameObject pickUpFx;

    [Header("Transistion")]
    public TransitionManager transitionManager;

    public float inCameraSize = 5.0f;
    public float outCameraSize = 6.0f;
    public bool isZoomIn = false;

    /// <summary>
    /// Restart count, saved under the "Count" key so it carries across sessions.
    /// </summary>
    public int countDead = 0;
    void Start () {
        countDead = PlayerPrefs.GetInt("Count",0);
        if (mapLoader == null) {
			mapLoader = FindObjectOfType<WitchMazeMapLoader> ();
		}

        if (transitionManager == null)
        {
            transitionManager = FindObjectOfType<TransitionManager>();
        }

        if (uiController == null)
        {
            uiController = FindObjectOfType<InGameUIController>();
        }
			
		// The loader gets its game reference before LoadMap runs below.
		mapLoader.game = this;

        // The camera starts zoomed out and zooms to inCameraSize 1.5 seconds later.
        Camera.main.orthographicSize = outCameraSize;

        LeanTween.delayedCall(1.5f, () =>
        {
            ZoomIn();
        });

        ads = FindObjectOfType<AdsController>();

        StartGame ();
		mapLoader.LoadMap ();
        // The music track index is the 0-based map index plus one.
        soundController.PlayBgMusic(mapLoader.CurrentMap + 1);
    }

    public void StartGame () {
		completed = false;
		started = true;
		isPaused = false;
        // Flags are set first so player input works as soon as the level starts.
        Time.timeScale = 1; // force the game continues despite scaled

        score = 0;
		ResetText ();
        ShowGuide();
        uiController.ShowIntro();
    }

    void ShowGuide()
    {
        // The first play stores 1 under "isFirstTimePlay", so later sessions start with the guide
        // hidden.
        int isFirstTimePlay = PlayerPrefs.GetInt("isFirstTimePlay", 0);
        if (isFirstTimePlay == 0)
        {
            PlayerPrefs.SetInt("isFirstTimePlay", 1);
            PlayerPrefs.Save();
            guide.SetActive(true);
           

        } else {
            guide.SetActive(false);
        }
    }

    public void HideGuide()
    {
        guide.SetActive(false);
    }

    void Update () {
        // Holding A clears all PlayerPrefs every frame, including the first-play flag and the
        // restart count.
        if (Input.GetKey (KeyCode.A)) {
			PlayerPrefs.DeleteAll ();
		}
	}

    public void ZoomIn()
    {
        // The flag makes repeat calls do nothing; with the defaults the size goes from 6 to 5 over
        // 0.5 seconds with an elastic ease.
        if (!isZoomIn) {
            isZoomIn = true;
            DOTween.To((x) => { Camera.main.orthographicSize = x; }, Camera.main.orthographicSize, inCameraSize, 0.5f).SetEase(Ease.InOutElastic);
        }
    }

    public void ZoomOut()
    {
        if (isZoomIn) {
            isZoomIn = false;
            DOTween.To((x) => { Camera.main.orthographicSize = x; }, Camera.main.orthographicSize, outCameraSize, 0.5f).SetEase(Ease.InOutElastic);
        }       
    }

	public void RestartLevel () {
        
        // Example: with 3 saved, this restart stores 4, shows the rewarded ad and stores 0 again.
        countDead += 1;       
        PlayerPrefs.SetInt("Count", countDead);
        if (PlayerPrefs.GetInt("Count")>=4) {
            countDead = 0;
            AdsController._instance.ShowRewardedAd();              
            PlayerPrefs.SetInt("Count", countDead);
        }
        // The map reloads before the player's Reset, which leaves its position unchanged.
        mapLoader.LoadMap();
        playerController.Reset();
        // clear fx effects
        pickUpFx.SetActive(false);
        iconTrailFx.SetActive(false);
        highLightFx.SetActive(false);

        StartGame();
	}

    // When the player died, called this to end game
	public void LetFinish (bool win) {
		// A win sets completed, but NextLevel then calls StartGame, which clears it again.
		if (win) {
			completed = true;
            NextLevel();
		} else {
			RestartLevel();
		}
	}

	public void NextLevel () {
        mapLoader.NextMap();
        StartGame();
    }

    public bool CheckComplete () {
		return false;
	}

    public void OnPauseClick()
    {
        if (isPaused || completed)
            return;

        // Cancels any touch press in progress so a release over the dialog is not taken as a move.
        playerController.toucheCount = 0;
        
        soundController.playSourceSound(SoundController.SoundSources.Click);
        
        AnimateOpenDialog();

        btnNextLevel.SetActive(false);
        titleCompleted.SetActive(false);
        btnResume.SetActive(true);
        titlePause.SetActive(true);
    }

    private void AnimateOpenDialog()
    {
        ads.ShowBanner();
        btnPause.SetActive(false);
        btnMoreGame.SetActive(false);
        // Setting isPaused stops PlayerController.Update from reading input.
        isPaused = true;

        // start animation update
        EndGameDialog endGame = gameDialog.GetComponent<EndGameDialog>();
        endGame.ShowCandies(playerController.candyNum);
        gameDialog.SetActive(true);
        LeanTween.cancel(gameDialog);
        // Pops the dialog from scale 0.5 to 1.2 in 0.2 seconds, then settles it at 1.0 in 0.1
        // seconds.
        gameDialog.transform.localScale = Vector3.one * 0.5f;
        LeanTween.scale(gameDialog, Vector3.one * 1.2f, 0.2f).setOnComplete(
        () =>
        {
            LeanTween.scale(gameDialog, Vector3.one * 1f, 0.1f).setOnComplete(
            () =>
            {
            });
        });
    }

    public void OnCompletedLevel(int _levelNumber, int candies)
    {
        completed = true;

        AnimateOpenDialog();

        LevelsMap.CompleteLevel(_levelNumber + 1, candies); // level index starts at 1

        titleCompleted.SetActive(true);
        titlePause.SetActive(false);
        btnResume.SetActive(false);

        // if off the last stage
        if (_levelNumber < 30) {
            // Map indices below 30 offer the next level; 30 and above show the more-games button
            // instead.
            btnNextLevel.SetActive(true);
            btnMoreGame.SetActive(false);
        } else {
            btnNextLevel.SetActive(false);
            btnMoreGame.SetActive(true);
        }
    }

    public void OnClickLevelSelect()
    {
        DismissDialog();
        transitionManager.TransitionOutAndLoadScene("LevelsMap");
    }

    public void OnResume()
    {
        DismissDialog();
    }

    public void OnClickReplay()
    {
        DismissDialog();
        RestartLevel();
        StartGame();
    }

    public void OnClickNextLevel()
    {
        DismissDialog();
        NextLevel();
    }

    public void UpdateCandies (int num) {
		// For example, 3 candies shows "x3".
		txtCandies.text = "x" + num;

		if (candyImgPrefab) {
            MoveIconToPlayer(candyImgPrefab);
		}
	}

    // display the high light fx when item is picked
    public void HighLightItem()
    {
        Vector3 fromPos = playerController.transform.position;
        if (pickUpFx)
        {
            pickUpFx.SetActive(true);
            pickUpFx.transform.position = fromPos;

            LeanTween.delayedCall(1.2f, () => {
                pickUpFx.SetActive(false);
            });
        }
    }

    void MoveIconToPlayer(GameObject imgPrefab)
    {
        // The icon copy starts at the player and flies to the prefab's own position.
        Vector3 fromPos = playerController.transform.position;
        Vector3 toPos = imgPrefab.transform.position;
        // instantiate the prefab
        var newIcon = Instantiate(imgPrefab);

        newIcon.transform.SetParent(canvas.transform, false);
        newIcon.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        // A screen-space overlay canvas uses screen coordinates, so the player's world position is
        // converted first; other render modes use it as is.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            newIcon.transform.position = Camera.main.WorldToScreenPoint(fromPos);
        else
            newIcon.transform.position = fromPos;
        // in case with trail fx
        if (iconTrailFx)
        {
            iconTrailFx.SetActive(true);
            // One shared trail object is parented to the newest icon, so overlapping pickups move
            // it to the latest one.
            iconTrailFx.transform.SetParent(newIcon.transform, false);
            iconTrailFx.transform.localPosition = new Vector3(0, 0, 0);
        }

        // move the object
        LeanTween.move(newIcon, toPos, 0.5f).setOnComplete(
            () => {
                // disable trail fx
                if (iconTrailFx) {
                    // The trail goes back to the canvas before the icon is destroyed, so it
                    // survives to be reused.
                    iconTrailFx.transform.SetParent(canvas.transform, false);
                    iconTrailFx.SetActive(false);
                }
                // when the icon reach the label, then display a highlight fx
                if (highLightFx) {
                    highLightFx.SetActive(true);

                    // destroy highlight fx
                    LeanTween.delayedCall(1.2f, () => {
                        highLightFx.SetActive(false);
                    });
                }
                // destroy the icon after finish animation
                Destroy(newIcon);
            }
        );
    }

    public void UpdatePotions (int num) {
		txtPotions.text = "x" + num;
	}

	public void UpdatePotionWithAnimation (int num) {
		if (potionImgPrefab) {
            MoveIconToPlayer(potionImgPrefab);
        }
        UpdatePotions(num);
	}

    public void UpdateLevelText(int num)
    {
        txtLevel.text = " " + num;
    }

	public void ResetText () {
		txtCandies.text = "x0";
		txtPotions.text = "x0";
        // The level label is 1-based.
        txtLevel.text = " " + (mapLoader.CurrentMap + 1);
    }

    // PAD CONTROLLER

    public void OnGamePadClick(string direction)
    {
        playerController.MoveByDirection(direction);
    }

    public void OnClickMoreGame()
    {
        Application.OpenURL("https://play.google.com/store/apps/developer?id=DormeRenVN");
    }

    public void DismissDialog()
    {
        ads.HideAds();

        soundController.playSourceSound(SoundController.SoundSources.Click);
        LeanTween.cancel(gameDialog);
        // start animation update
        LeanTween.scale(gameDialog, Vector3.one * 1.2f, 0.2f).setOnComplete(
        () =>
        {
            LeanTween.scale(gameDialog, Vector3.one * 0.6f, 0.1f).setOnComplete(
                () =>
                {
                    btnPause.SetActive(true);
                    // isPaused clears only after the 0.3-second closing animation, so input stays
                    // blocked until the dialog is gone.
                    isPaused = false;
                    gameDialog.SetActive(false);
                    LeanTween.resumeAll();
                });
        });
    }
}
