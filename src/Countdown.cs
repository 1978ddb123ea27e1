/*
 * Drives a Tag's text from a timer that starts at Start. Each frame it shows the time left, or
 * FixedValue when that is set. When time runs out it fires OnComplete, also fires OnCompleteUser
 * if the countdown belongs to the local user, and destroys its object.
 */
using UnityEngine;

public class Countdown : MonoBehaviour
{
    private float startTime;
    private Tag tag;
    /// <summary>
    /// Counted from Start, not from when the field is set; Base.RequestTask sets it before the
    /// first frame.
    /// </summary>
    public float Durtation;
    public long UserId;
    private bool destroyed;
    public string FixedValue = string.Empty;

#pragma warning disable 0649
    public UnityEngine.Events.UnityEvent OnComplete;
#pragma warning restore 0649
#pragma warning disable 0649
    public UnityEngine.Events.UnityEvent OnInit;

#pragma warning restore 0649
#pragma warning disable 0649
    public UnityEngine.Events.UnityEvent OnCompleteUser;
#pragma warning restore 0649

    // Use this for initialization
    void Start()
    {
        startTime = Time.realtimeSinceStartup;
        tag = GetComponent<Tag>();

        if (OnInit != null)
        {
            OnInit.Invoke();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (tag != null && !destroyed)
        {
            // A non-empty FixedValue halts completion entirely; loading placeholders show "..."
            // this way and never finish.
            if (FixedValue == string.Empty)
            {
                // A duration of 90 started 30 seconds ago leaves 60.
                float timeleft = Durtation - (Time.realtimeSinceStartup - startTime);
                if (timeleft > 0)
                {
                    tag.Value = Helper.FormatInterval(timeleft);
                }
                else
                {
                    if (OnComplete != null)
                    {
                        OnComplete.Invoke();
                    }

                    if (UserId == Root.I.UserId)
                    {
                        if (OnCompleteUser != null)
                        {
                            OnCompleteUser.Invoke();
                        }
                    }
                    // The flag keeps the completion events from firing again before the object is
                    // gone.
                    destroyed = true;
                    Destroy(this.gameObject);
                }
            }
            else
            {
                tag.Value = FixedValue;
            }
        }
    }
}
