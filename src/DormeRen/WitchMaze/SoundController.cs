using UnityEngine;

namespace DormeRen.WitchMaze
{
    public class SoundController : MonoBehaviour {
        public enum SoundSources { Move, Click, OpenDoor, EatPotion, EatCandy, Win }

        public AudioSource audioSource;
        public AudioClip[] soundClips; // one for each sound source, in the enum's order
        public AudioClip[] bgMusics; // one for each level, from level 1; the list repeats after the last

        public void playSourceSound (SoundSources source) {
            audioSource.PlayOneShot (soundClips[(int)source]);
        }

        public void PlayBgMusic (int level) {
            audioSource.clip = bgMusics[(level - 1) % bgMusics.Length];
            audioSource.Play ();
        }
    }
}
