/*
 * Holds the latest resources object pushed by the backend and answers whether amounts are
 * available. Payments deduct from it locally until the next push replaces it. Costs are objects
 * mapping resource names to amounts, and the helpers give the largest, smallest and total amount
 * of such an object.
 */
using System;
using System.Linq;
using SimpleJSON;

internal class ResourceManager
{
    private JSONNode currentData;

    public ResourceManager()
    {
        Root.I.Backend.On("resources", receive, "temporary");
    }

    public JSONNode Current
    {
        get { return currentData; }
    }

    private void receive(JSONNode data)
    {
        currentData = data;
    }

    public bool Check(string name, double value)
    {
        if (currentData == null)
        {
            return false;
        }

        // With no stock or no such resource, any value, zero included, counts as unaffordable.
        if (currentData[name] == null)
        {
            return false;
        }

        if (currentData[name] == null)
        {
            return (value != 0);
        }

        return currentData[name].AsDouble >= value;
    }

    public bool Pay(string name, double value)
    {
        if (!Check(name, value))
        {
            return false;
        }

        currentData[name].AsDouble -= value;
        return true;
    }

    public bool Pay(JSONNode costs)
    {
        if (!Check(costs))
        {
            return false;
        }

        // Check has passed for every key, so either all amounts are deducted or none are.
        foreach (string key in costs.AsObject.Keys)
        {
            currentData[key].AsDouble -= costs[key].AsDouble;
        }

        return true;
    }

    public double Max(JSONNode res)
    {
        return res.Childs.Select(a => a.AsDouble).Max();
    }

    public String MaxName(JSONNode res)
    {
        // Keeps the key with the greater amount, and a tie keeps the earlier key. Example: {a:3,
        // b:5, c:5} gives b. An object with no keys makes Aggregate throw.
        return res.AsObject.Keys.Aggregate((a, b) => res[a].AsDouble > res[b].AsDouble ? a : b);
    }

    public double Min(JSONNode res)
    {
        return res.Childs.Select(a => a.AsDouble).Min();
    }

    public double Sum(JSONNode res)
    {
        return res.Childs.Sum(a => a.AsDouble);
    }

    public bool Check(JSONNode costs, double factor = 1)
    {
        foreach (string key in costs.AsObject.Keys)
        {
            if (!Check(key, costs[key].AsDouble * factor))
            {
                return false;
            }
        }

        return true;
    }
}
