/*
 * Holds a static instance with start and stop controls for a timer value and its UI text. Start
 * clears the value and sets the active flag, and EndTimer clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;


public class TimerTalbelix : MonoBehaviour
{
    private bool timerActive = false;
    float timer;
    public Text timerTxt;
    public static TimerTalbelix instance;

	void Start ()
    {
        // Set in Start, not Awake, so other scripts cannot use the instance during their own
        // Awake.
        instance = this;
        
    }

    public void StartTimer()
    {
        timer = 0;
        timerActive = true;
    }

    public void EndTimer()
    {
        timerActive = false;
    }

}
