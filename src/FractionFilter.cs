/*
 * Shows this object only while the given fraction equals FractionId. Start passes its own id, so
 * the object starts visible until a base sends its fraction.
 */
using UnityEngine;

public class FractionFilter : MonoBehaviour
{
    public long FractionId;
    private long currentFraction;

    void Start()
    {
        UpdateFilter(this.FractionId);
    }

    public void UpdateFilter(long fractionid)
    {
        this.currentFraction = fractionid;
        this.gameObject.SetActive(false);
        if (fractionid == FractionId)
        {
            this.gameObject.SetActive(true);
        }
    }

}
