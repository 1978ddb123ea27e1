/*
 * Shows one named resource amount in the attached Text, formatted by Helper, and updates on every
 * resources message. It shows 0 when the resource is absent.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class ResourceText : MonoBehaviour
{
    public string ResourceName;

    void Awake()
    {
        Root.I.Backend.On("resources", receive, "fixed");

        Text text = GetComponent<Text>();
        if (text != null)
        {
            text.text = "0";
        }

        if (Root.I.Game.ResourceManager != null && Root.I.Game.ResourceManager.Current != null)
        {
            receive(Root.I.Game.ResourceManager.Current);
        }
    }
	
    private void receive(JSONNode data)
    {
        // A destroyed component compares equal to null through Unity's operator, so a message
        // arriving after destruction returns here.
        if (this == null)
        {
            return;
        }

        Text text = GetComponent<Text>();
        if (text != null)
        {
            if (data[ResourceName] != null)
            {
                text.text = Helper.FormatNumber(data[ResourceName].AsDouble);
            }
            else
            {
                text.text = "0";
            }
        }
    }
}
