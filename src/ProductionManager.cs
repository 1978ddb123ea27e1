/*
 * Holds the latest production entries from the backend's "Production" message, keyed by id, and
 * decides whether a building can start one. Until the first message arrives, every lookup finds
 * nothing.
 */
using System.Collections.Generic;

class ProductionManager
{
    private Dictionary<long, UnitProduction> production = new Dictionary<long, UnitProduction>();

    public ProductionManager()
    {
        Root.I.Backend.On("Production", receiveProduction, "temporary");
    }

    public bool IsProducable(long id, Building building)
    {
        // An entry is producible only if it exists, the building's step has reached RequiredStep,
        // no "production" task runs on its base, and the resource manager accepts its costs at
        // factor 1.
        return production.ContainsKey(id) && production[id].RequiredStep <= building.Step && !building.Base.TaskRunning("production") && Root.I.Game.ResourceManager.Check(production[id].Costs, 1d);
    }

    public UnitProduction GetProduction(long id)
    {
        return production.ContainsKey(id) ? production[id] : null;
    }

    private void receiveProduction(SimpleJSON.JSONNode nodes)
    {
        nodes = nodes["productions"];
        // The entries are collected into a new dictionary that replaces the old one at the end.
        // When ids repeat, the first entry is kept.
        Dictionary<long, UnitProduction> assembly = new Dictionary<long, UnitProduction>();
        foreach(SimpleJSON.JSONNode productionData in nodes.Childs)
        {
            UnitProduction prod = new UnitProduction()
            {
                Name = productionData["name"],
                Costs = productionData["costs"],
                RequiredStep = productionData["requiredStep"].AsInt,
                UnitDataId = productionData["unitdataid"].AsLong,
                RequiredBlueprint = productionData["premiumfeatureid"].AsLong,
                Id = productionData["id"].AsLong
            };

            if(assembly.ContainsKey(prod.Id) == false)
            {
                assembly.Add(prod.Id, prod);
            }
        }

        production = assembly;
    }


}
