/*
 * Sends the CheckBan pull for the user every CheckInterval seconds of real time while the Game
 * view is active.
 */
using UnityEngine;

class CheckBan : MonoBehaviour {

    public float CheckInterval = 500f;
    private float lastCheck;

    void Start()
    {
        // Starting one interval back lets the first check run right away instead of after a full
        // wait.
        lastCheck = -CheckInterval;
    }

    void Update () {
        if (lastCheck < Time.realtimeSinceStartup - CheckInterval && Root.I.View.IsViewActive("Game"))
        {
            lastCheck = Time.realtimeSinceStartup;

            Root.I.Backend.Pull("user", "CheckBan", null, null, "userkey", null);
        }
	}
}
