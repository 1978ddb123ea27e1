/*
 * Holds the list of items that reveal fog and answers whether a given item is visible. An item is
 * visible if it reveals fog itself, or if its edge lies within some revealer's view range. Every
 * access to the list is locked.
 */
using System.Collections.Generic;
using UnityEngine;

public class FogOfWarManager
{
    List<FogOfWarItem> revealItems = new List<FogOfWarItem>();

    public void Reveal(FogOfWarItem item)
    {
        lock (revealItems)
        {
            if (!revealItems.Contains(item))
            {
                revealItems.Add(item);
            }
        }
    }

    public void Hide(FogOfWarItem item)
    {
        lock (revealItems)
        {
            if (revealItems.Contains(item))
            {
                revealItems.Remove(item);
            }
        }
    }

    public bool Check(FogOfWarItem item)
    {
        if (item == null)
        {
            return false;
        }
        lock (revealItems)
        {
            if (revealItems.Contains(item))
            {
                return true;
            }
            float iRadius = item.Radius;
            foreach (FogOfWarItem r in revealItems)
            {
                if (r != null)
                {
                    // The item is visible when the centre distance minus the revealer's view range
                    // minus the item's radius is at most zero; for example, distance 12, view
                    // range 10 and radius 2 give 0, so the item is visible.
                    if (Vector3.Distance(item.transform.position, r.transform.position) - r.ViewRange - iRadius <= 0.0f)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
