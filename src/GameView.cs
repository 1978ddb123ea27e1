/*
 * Decides whether a click should act on the game world. It tracks mouse drags across frames and
 * reports the GUI as busy when a non-text UI graphic is under the cursor, another view is open,
 * the game view is inactive, or the building menu or an alert is showing. RequestGameAction
 * combines both checks. Load also registers the "fixed" Game handler, which loads the map named in
 * the message.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class GameView : View
{
    private static bool isDrag = false;
    float dragDst = 20f;
    bool lastMouseState;
    Vector3 mouseDownPos;

    public static bool IsGUIActive(bool checkUIElements = true)
    {
        if (checkUIElements)
        {
            Vector2 mousePos = Input.mousePosition;
            foreach (MaskableGraphic graphic in FindObjectsOfType<MaskableGraphic>())
            {
                // Text graphics are skipped, so labels under the cursor do not block game clicks.
                if (graphic is Text) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, mousePos)) return true;
            }
        }

        // check if other ui element or window ist shown
        foreach (View view in Root.I.View.Views)
        {
            if (view is GameView)
            {
                if (!view.Active)
                {
                    return true;
                }
            }
            else if (view.Active)
            {
                return true;
            }
        }

        return Root.I.Game.BaseManager.BuildingMenuActive || Alert.Acitve;
    }

    void Update()
    {
        // check for drag
        var mouseState = Input.GetMouseButton(0) || Input.GetMouseButton(1);
        if (mouseState && !lastMouseState)
        {
            mouseDownPos = Input.mousePosition;
            isDrag = false;
        }
        lastMouseState = mouseState;

        // A press becomes a drag once the cursor moves more than 20 pixels from where the button
        // went down. isDrag is static, so it is shared by every caller and stays set until the
        // next press.
        if (mouseState && !isDrag && Vector3.Distance(mouseDownPos, Input.mousePosition) > dragDst)
        {
            isDrag = true;
        }
    }

    public static bool RequestGameAction()
    {
        return !IsGUIActive() && !isDrag;
    }

    public override void Load()
    {
        Root.I.Backend.On("Game", (data) => Root.I.Game.Load(data["mapid"].AsLong), "fixed");
        base.Load();
    }

    public void Reload()
    {
        Root.I.Game.Load(Root.I.Game.MapId);
    } 
};
