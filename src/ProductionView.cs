/*
 * Rebuilds the production panel's buttons for a building. It resolves the given ids through the
 * production manager, skips unknown ones, sorts the rest by cost and creates one button for each,
 * marked producible or not. The building and ids are kept so UpdateView can rebuild from the same
 * inputs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ProductionView : View
{

    public Transform ButtonContainer;

    private Building building;
    private int[] productionIds;

    public void SetData(Building building, int[] productionIds)
    {
        if (ButtonContainer == null) return;

        this.building = building;
        this.productionIds = productionIds;

        // Unity runs Destroy at the end of the frame, so childCount and the child indexes stay
        // stable while this loop runs.
        for (int i = 0; i < ButtonContainer.childCount; i++)
        {
            Destroy(ButtonContainer.GetChild(i).gameObject);
        }

        List<UnitProduction> productions = new List<UnitProduction>();
        ResourceManager res = Root.I.Game.ResourceManager;

        foreach(long pId in productionIds)
        {
            UnitProduction production = Root.I.Game.ProductionManager.GetProduction(pId);
            if(production != null) productions.Add(production);
        }

        

        // Cheapest first, ordered by the resource manager's sum over each cost node.
        productions = productions.OrderBy(a => res.Sum(a.Costs)).ToList();

        foreach (UnitProduction p in productions)
        {
            bool canbuild = Root.I.Game.ProductionManager.IsProducable(p.Id, building);

            GameObject g = Instantiate<GameObject>(Resources.Load<GameObject>("ProductionButton"));
            g.GetComponent<UnitProductionButton>().Prepare(p, building, canbuild);
            g.transform.SetParent(ButtonContainer);
            g.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }


    }

    public void UpdateView()
    {
        this.SetData(building, productionIds);
    }

}
