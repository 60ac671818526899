using UnityEngine;

namespace DormeRen.WitchMaze
{
    // The maze's objects. Each marks what the witch touched; PlayerController.OnTriggerEnter2D does the work.
    public class Key : MonoBehaviour { }
    public class Candy : MonoBehaviour { }
    public class Potion : MonoBehaviour { }
    public class Trap : MonoBehaviour { }
    public class GunProjectile : MonoBehaviour { }
    public class Pumpkin : MonoBehaviour { }
    public class Pot : MonoBehaviour { }
    public class Ghost : MonoBehaviour { }

    // The exit door: the key opens it, and it stays open.
    public class Door : MonoBehaviour {
        public bool isOpen = false;

        public void LetOpen () {
            isOpen = true;
        }
    }

    // Zones pair as 1 and 2, 3 and 4.
    public class Portal : MonoBehaviour {
        public int zone;
        public int cellX, cellY;
    }

    // A closed horizontal gate blocks up and down, a closed vertical one left and right.
    public class Gate : MonoBehaviour {
        public bool isHorizontal;
        public bool isOpenState;
    }

    public class GateTrigger : MonoBehaviour {
        public int cellX, cellY;

        // Opens the map's closed gates and closes its open ones.
        public void SwitchState () {
            foreach (Gate gate in FindObjectsOfType<Gate> ()) {
                gate.isOpenState = !gate.isOpenState;
            }
        }
    }
}
