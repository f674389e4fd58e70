/*
 * Shows a countdown value on the attached Text as two-digit seconds with hundredths. When the
 * value reaches zero or below, it flashes the display and sets timeUp. Setting currentTime to -1
 * makes it idle, and Update only renders the value that other code sets.
 */
using System.Collections;

using UnityEngine;

using UnityEngine.UI;

public class DigitalTimerCountdown : MonoBehaviour
{
    /// <summary>
    /// -1 is the idle value, and Update does nothing while it holds.
    /// </summary>
    public float currentTime = -1;

    public Text text;

    public bool timeUp = false;


    void Awake()
    {
        text = GetComponent<Text>();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    public void setText(float time)
    {
        // For example, 5.256 shows as 05.26.
        text.text = string.Format("{0:00.00}",time);
    }

    void Update()
    {
        if(currentTime == -1)
        {
            return;
        }
        // Blink sets currentTime to -1 before its first yield, so the next frame returns early and
        // only one Blink runs.
        if(currentTime <= 0)
        {
            StartCoroutine(Blink());
        }
        else
        {
            text.text = string.Format("{0:00.00}",currentTime);
        }



        
    }

    IEnumerator Blink()
    {
        timeUp = true;
        currentTime = -1;
        text.text = "";
        yield return new WaitForSeconds(0.3f);
        text.text = "00:00";
        yield return new WaitForSeconds(0.3f);
        text.text = "";
        yield return new WaitForSeconds(0.3f);
        text.text = "00:00";
        yield return new WaitForSeconds(0.3f);
        text.text = "";
        yield return new WaitForSeconds(0.3f);
        text.text = "00:00";
        yield return new WaitForSeconds(0.3f);
        text.text = "";
        yield return new WaitForSeconds(0.3f);
        text.text = "00:00";
        yield return new WaitForSeconds(0.3f);
        text.text = "";
        yield return new WaitForSeconds(0.3f);
        text.text = "00:00";
        yield return new WaitForSeconds(0.3f);
        text.text = "";
        yield return new WaitForSeconds(0.3f);
        text.text = "00:00";
    }

}
