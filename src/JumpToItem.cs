/*
 * Base for jump buttons: each press moves the camera next to an item from the subclass's GetItems
 * and raises OnJump with it. Every item carries a cycle index. After more than 60 real seconds
 * without a jump, the list is rebuilt and sorted by distance from the camera; otherwise it is only
 * refreshed, which keeps the existing order and appends new items. currentIndex holds the last
 * visited index, so repeated presses step through the cycle and wrap to the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public abstract class JumpToItem : MonoBehaviour
{
    [SerializeField]
    private Camera camera;

    protected abstract float FirstMinDst { get; }

    /// <summary>
    /// Added to the target's x and z (the vector's y is used for z), while the camera keeps its own
    /// height.
    /// </summary>
    [SerializeField]
    private Vector2 addVector = new Vector2(0, -25);

    [Serializable()]
    public class JumpEvent : UnityEvent<MonoBehaviour> { }

    [SerializeField]
    private JumpEvent onJump = new JumpEvent();

    private List<Item> items = new List<Item>();

    private float lastJump = float.MinValue;
    private int currentIndex = -1;

    private class Item
    {
        public int Index;
        public MonoBehaviour Target;
    }

    public UnityEvent<MonoBehaviour> OnJump
    {
        get { return onJump; }
    }
	
    public virtual void Jump()
    {
        if (Helper.IsInputFieldFocused())
        {
            return;
        }

        // Example: last jump at 100 s and now 170 s gives 100 < 110, so the cycle restarts from
        // the nearest item; at 150 s the current order is kept.
        if (lastJump < Time.realtimeSinceStartup - 60)
        {
            reorder();
        }
        else
        {
            refresh();
        }

        lastJump = Time.realtimeSinceStartup;

        // The list stays in ascending index order, because reorder numbers it 0..n-1 and refresh
        // only appends higher indexes. The first index above currentIndex is therefore the next
        // stop, and the code falls back to the first item after the last one.
        Item item = items.FirstOrDefault(a => a.Index > currentIndex);
        if (item == null)
        {
            item = items.FirstOrDefault();
        }

        if (item != null)
        {
            currentIndex = item.Index;
            camera.transform.position = new Vector3(item.Target.transform.position.x + addVector.x, camera.transform.position.y, item.Target.transform.position.z + addVector.y);

            if (onJump != null)
            {
                onJump.Invoke(item.Target);
            }
        }
    }

    private void reorder()
    {
        lock (items)
        {
            items.Clear();
            refresh();
            
            Vector3 center = camera.transform.position;

            items = items.OrderBy(a => Vector3.Distance(center, a.Target.transform.position)).ToList();

            if (items.Count > 0)
            {
                var item = items[0];
                // An item nearer than FirstMinDst to the camera goes to the end, so the first jump
                // lands on a different item.
                if (Vector3.Distance(center, item.Target.transform.position) < FirstMinDst)
                {
                    items.Remove(item);
                    items.Add(item);
                }
            }

            int i = 0;
            foreach (Item it in items)
            {
                it.Index = i++;
            }

            currentIndex = -1;
        }
    }

    private void refresh()
    {
        lock (items)
        {
            var currentItems = GetItems();
            foreach (var item in currentItems)
            {
                if (item == null)
                {
                    continue;
                }

                if (items.Any(a => a.Target == item))
                {
                    continue;
                }

                // New items take the index after the highest, so they come after the existing order
                // in the cycle.
                items.Add(new Item() { Index = items.Count > 0 ? items.Max(a => a.Index) + 1 : 0, Target = item });
            }

            // Items whose targets GetItems no longer returns are dropped. The comparison uses the
            // same result that was enumerated above.
            items.RemoveAll(a => !currentItems.Contains(a.Target));
        }
    }

    protected abstract IEnumerable<MonoBehaviour> GetItems();

    protected void hideBuildingMenu()
    {
        foreach (var e in FindObjectsOfType<BuildingMenu>())
        {
            if (e != null)
            {
                e.Hide();
            }
        }
    }

    protected void hideBuildingMenu(MonoBehaviour unused)
    {
        hideBuildingMenu();
    }
}
