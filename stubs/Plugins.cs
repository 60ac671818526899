// Stand-ins for the plug-ins that the game calls, with only the members it calls:
// - TransitionManager (a scene transitions package): loads the scene at once, with no transition.
// - LevelsMap (a levels-map package): keeps each level's stars in PlayerPrefs, under "Level" and its number.
// - CameraFilterPack_FX_Spot (a camera filter, a renderer effect): does nothing; nothing is drawn.
// - AdsController (the ad service): shows no ads; it prints what it would show.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FlipWebApps.BeautifulTransitions.Scripts.Transitions
{
    public class TransitionManager : MonoBehaviour
    {
        public void TransitionOutAndLoadScene (string sceneName) => SceneManager.LoadScene(sceneName);
    }
}

namespace Assets.Plugins.SmartLevelsMap.Scripts
{
    public static class LevelsMap
    {
        public static void CompleteLevel (int number, int starsCount) => PlayerPrefs.SetInt("Level" + number, starsCount);
    }
}

public class CameraFilterPack_FX_Spot : MonoBehaviour { }

public class AdsController : MonoBehaviour
{
    public static AdsController _instance;

    void Awake () { _instance = this; }

    public void ShowRewardedAd () => Debug.Log("ad: rewarded video");
    public void ShowBanner () => Debug.Log("ad: banner");
    public void HideAds () => Debug.Log("ad: hidden");
}
