/*
 * Rotates this object's RectTransform about z by angleStep degrees in discrete steps, at most one
 * per timeStep seconds, when Loading is called every frame.
 */
using UnityEngine;

public class LoadingAnimation : MonoBehaviour
{
    private float startTime;

    public void Loading(float timeStep, float angleStep)
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        if ((Time.time - startTime) >= timeStep)
        {
            Vector3 angle = rectTransform.localEulerAngles;
            angle.z += angleStep;
            rectTransform.localEulerAngles = angle;
            // Restarting the interval from now means a slow frame delays later steps instead of
            // letting them catch up.
            startTime = Time.time;
        }
    }

    void Start()
    {
        startTime = Time.time;
    }
}
