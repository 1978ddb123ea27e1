/*
 * Counts a task down from Duration in real time, never below 0, timed from Start when created.
 */
using UnityEngine;

public class Task{
    public string Type;
    public float Start = Time.realtimeSinceStartup;
    public float Duration;
    public Countdown Countdown;
    public Tag Tag;
    
    public float TimeLeft {
        get { return Mathf.Max(0, Duration - (Time.realtimeSinceStartup - Start)); }    
    }
}
