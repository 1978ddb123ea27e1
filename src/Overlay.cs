/*
 * Every 0.07 seconds, places this object at the target's x and z at height zero and renders the
 * mask camera by hand. Awake disables that camera, so it draws only on these explicit calls, in
 * edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Overlay : MonoBehaviour
{
    [SerializeField]
    private Camera maskCamera = null;
    [SerializeField]
    private Transform targetPosition = null;
    private float nextUpdate;
    private float updateInterval = 0.07f;

    void Awake()
    {
        if (maskCamera != null)
        {
            maskCamera.enabled = false;
        }
    }

    void Update()
    {
        if (nextUpdate > Time.time)
        {
            return;
        }
        nextUpdate = Time.time + updateInterval;
        Vector3 pos = targetPosition.position;
        this.transform.position = new Vector3(pos.x, 0, pos.z);
        maskCamera.Render();
    }
}
