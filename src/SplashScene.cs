using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScene : MonoBehaviour
{

    public Slider slider;

    public float value;


    // Start is called before the first frame update
    void Start()
    {

        // The scene changes after `value` seconds, while the bar fills to 3 at one unit per
        // second. The two only match when value is 3.
        StartCoroutine(GotoStartScene(value));

        slider.minValue = 0;
        slider.maxValue = 3;
        slider.value = 0;
        Debug.Log(Time.deltaTime);

    }

    // Update is called once per frame
    void Update()
    {
        slider.value += Time.deltaTime;
    }

    IEnumerator GotoStartScene(float time)
    {
        yield return new WaitForSeconds(time);
        SceneManager.LoadScene("MainMenu");
    }
}
