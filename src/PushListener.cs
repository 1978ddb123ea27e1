/*
 * Subscribes to the backend push named in EventName on Start; subclasses override push to act on
 * its data.
 */
using UnityEngine;
using SimpleJSON;
public class PushListener : MonoBehaviour
{
    public string EventName;
    void Start()
    {
        if (EventName != null && EventName.Length > 0)
        {
            Root.I.Backend.On(EventName, push, "temporary");
        }
    }

    protected virtual void push(JSONNode data)
    {

    }
}
