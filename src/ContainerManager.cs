/*
 * Finds a scene object by the name passed in, caching it once found; Clear destroys every child
 * under it.
 */
using UnityEngine;

class ContainerManager
{
    GameObject container;
    string tag = string.Empty;

    public ContainerManager(string tag)
    {
        this.tag = tag;
    }

    public GameObject Container
    {
        get
        {
            // The lookup repeats on each access while the object is still missing.
            if (container == null) container = GameObject.Find(tag);
            return container;
        }
    }

    public virtual void Clear()
    {
        if (Container != null)
        {
            foreach (Transform child in Container.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}
