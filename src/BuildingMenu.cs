/*
 * Popup menu for one building. On start it moves to the mouse position on its canvas, clamps
 * itself to a fixed box and tells the base manager that a menu is open. SetBuilding passes the
 * building to every button and sets the label. Hide destroys the menu and updates the manager
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingMenu : MonoBehaviour
{
    public TaskBtn[] Buttons;

    [SerializeField]
    private Text label;

    private Building building;
    public Building Building
    {
        get { return building; }
    }
    /// <summary>
    /// Set by Hide; after that, SetBuilding and Hide do nothing.
    /// </summary>
    bool distroyed;

    // Use this for initialization
    void Start()
    {
        var c = GetComponentInParent<Canvas>();
        Vector2 p = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle((c.transform as RectTransform), Input.mousePosition, c.worldCamera, out p);
        p = c.transform.TransformPoint(p);
        this.transform.position = p;
        this.transform.localScale = Vector3.one;

        // The anchored position is clamped to x -200..250 and y -150..150, so x 400 becomes 250.
        Vector3 t = (this.transform as RectTransform).anchoredPosition;
        (this.transform as RectTransform).anchoredPosition = new Vector3(Mathf.Clamp(t.x, -200, 250), Mathf.Clamp(t.y, -150, 150), 1);
        Root.I.Game.BaseManager.UpdateBuildingMenuActive();
    }

    public void SetBuilding(Building building)
    {
        if (distroyed)
        {
            return;
        }
        foreach (var button in Buttons)
        {
            button.SetBuilding(building);
        }

        this.building = building;
        if (label != null)
        {
            label.text = Root.I.Dictionary["BuildingName." + building.Name];
        }
    }

    public void Hide()
    {
        if (distroyed)
        {
            return;
        }
        // Deactivated before the deferred Destroy, so the FindObjectOfType lookup in
        // UpdateBuildingMenuActive no longer finds this menu.
        this.gameObject.SetActive(false);
        distroyed = true;
        GameObject.Destroy(gameObject);

        Root.I.Game.BaseManager.UpdateBuildingMenuActive();
    }
}
