/*
 * Shows the end-of-level candy count as "x" and the number, so 7 gives "x7".
 */
using UnityEngine;
using UnityEngine.UI;

namespace DormeRen.WitchMaze
{
    public class EndGameDialog : MonoBehaviour {
        public Text txtCandies;

        public void ShowCandies (int num) {
            txtCandies.text = "x" + num;
        }
    }
}
