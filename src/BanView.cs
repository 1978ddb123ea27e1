/*
 * Registers a handler for the backend's Ban push; when that push arrives, the app switches to the
 * Ban view.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class BanView : View
{
    public override void Load()
    {
        base.Load();

        Root.I.Backend.On("Ban", ban, "fixed");
    }

    static Action<JSONNode> fu;
    private void ban(JSONNode data)
    {

        Root.I.View.Switch("Ban");
    }
}
