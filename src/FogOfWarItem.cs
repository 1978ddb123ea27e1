/*
 * Shows or hides an object's animations, renderers, audio and halos according to fog of war.
 * Receive records the faction and ranges. An item of the local player's faction gets a reveal
 * object scaled to its view range and joins FogOfWarManager's reveal list; any other item leaves
 * that list. Update asks the manager for visibility at random intervals, or at once after Receive
 * or ForceUpdate. It only touches the toggle containers when visibility changes or an update is
 * forced.
 */
using UnityEngine;

public class FogOfWarItem : MonoBehaviour
{
    [SerializeField]
    private Transform[] toggleContainers;
    private GameObject fogReveal;
    private float radius;
    private float viewRange;
    private long fractionId;

    // performance
    private float nextCheck;
    private bool lastVisible = true;

    public float ViewRange
    {
        get { return viewRange; }
    }

    public float Radius
    {
        get { return radius; }
    }

    public void Receive(long fractionId, float viewRange, float radius)
    {
        // Until the map user data exists, the call is dropped entirely and nothing is recorded.
        if (Root.I.Game.UserManager.MapUserData == null)
        {
            return;
        }
        this.radius = radius;
        this.viewRange = viewRange;
        this.fractionId = fractionId;
        if (fractionId != Root.I.Game.UserManager.MapUserData.fractionid)
        {
            if (this.fogReveal != null)
            {
                GameObject.Destroy(fogReveal);
                fogReveal = null;
            }
            Root.I.Game.FogOfWarManager.Hide(this);
        }
        else
        {
            if (this.fogReveal == null)
            {
                fogReveal = Helper.Init("FogReveal", transform);
                fogReveal.transform.localPosition = Vector3.zero;
            }
            // The reveal object is scaled uniformly by viewRange; for example, 50 gives a scale of
            // (50, 50, 50).
            fogReveal.transform.localScale = new Vector3(viewRange, viewRange, viewRange);
            Root.I.Game.FogOfWarManager.Reveal(this);
        }
        forceUpdate = true;
    }

    /// <summary>
    /// Starts true, so the first Update applies visibility whatever lastVisible holds.
    /// </summary>
    private bool forceUpdate = true;
    public void ForceUpdate()
    {
        this.forceUpdate = true;
    }

    void Update()
    {
        if (!forceUpdate && nextCheck > Time.realtimeSinceStartup)
        {
            return;
        }
        // This is the integer overload of Random.Range, so the delay is a whole 3 to 9 seconds,
        // which spreads the checks of many items across different frames.
        nextCheck = Time.realtimeSinceStartup + Random.Range(3, 10);

        try
        {
            // Items of the player's own faction are always visible; others ask the manager. Any
            // exception is swallowed and leaves visibility unchanged, but forceUpdate is still
            // cleared below.
            bool visible = fractionId == Root.I.Game.UserManager.MapUserData.fractionid || Root.I.Game.FogOfWarManager.Check(this);
            if (forceUpdate || visible != lastVisible)
            {
                foreach (Transform t in toggleContainers)
                {
                    apply(t, visible);
                }
                lastVisible = visible;
            }
        }
        catch
        {
        }
        this.forceUpdate = false;
    }

    private void apply(Transform t, bool visible)
    {
        if (t == null)
        {
            return;
        }

        Helper.SetActive<Animation>(t, visible);
        Helper.SetActive<Renderer>(t, visible);
        Helper.SetActive<AudioSource>(t, visible);

        setHalo(t, visible);

        // Renderers and audio sources in all children, inactive ones included, are switched as
        // well.
        foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
        {
            if (r != null)
            {
                r.enabled = visible;
            }
        }
        foreach (AudioSource a in t.GetComponentsInChildren<AudioSource>(true))
        {
            if (a != null)
            {
                a.enabled = visible;
            }
        }
    }

    /// <summary>
    /// Looks up the Halo component by its type-name string and deactivates the whole GameObject
    /// that carries it, then recurses through every child transform.
    /// </summary>
    private void setHalo(Transform t, bool active)
    {
        var halo = t.GetComponent("Halo");
        if (halo)
        {
            halo.gameObject.SetActive(active);
        }
        foreach (Transform tt in t)
        {
            setHalo(tt, active);
        }
    }
};
