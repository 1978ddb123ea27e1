/*
 * Gives UI events a parameterless hook that clears whatever fleet is selected.
 */
using UnityEngine;

public class DisableSelection : MonoBehaviour
{
    public void Disable()
    {
        Root.I.Game.SelelctionManager.Deselect();
    }
}
