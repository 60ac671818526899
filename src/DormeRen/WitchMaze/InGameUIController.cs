using UnityEngine;

namespace DormeRen.WitchMaze
{
    public class InGameUIController : MonoBehaviour {
        public GameObject intro; // the level's intro
        public float introTime = 1.5f;

        // Shows the intro for a moment.
        public void ShowIntro () {
            intro.SetActive (true);
            LeanTween.delayedCall (introTime, () => {
                intro.SetActive (false);
            });
        }
    }
}
