/*
 * Shows the sprite of the resource with the largest amount in a resource object, loaded from
 * Resources as resource_ plus its name. It hides the image when no name applies.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class ResourceIcon : MonoBehaviour
{
    [SerializeField]
    private Image target;

    public void SetResource(JSONNode resource)
    {
        if (target == null)
        {
            return;
        }

        if (resource.AsObject == null)
        {
            SetByName(string.Empty);
            return;
        }

        SetByName(Root.I.Game.ResourceManager.MaxName(resource));
    }

    public void SetByName(string name)
    {
        // Names under two characters clear the sprite and make the image fully transparent.
        if (name.Length < 2)
        {
            target.sprite = null;
            target.color = new Color(0, 0, 0, 0);
            return;
        }

        target.color = new Color(1, 1, 1, 1);
        target.sprite = Resources.Load<Sprite>("resource_" + name);
    }
}
