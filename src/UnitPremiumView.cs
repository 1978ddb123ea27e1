/*
 * Asks the user to buy a missing blueprint before a unit can be produced. It fills a localized
 * description, the unit's disabled icon and the diamond price, then either buys the feature or
 * returns to the production panel. Both paths rebuild the ProductionView so producibility reflects
 * the new state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitPremiumView : View
{
    public Image Icon;
    public Text Description;
    public Text PremiumAmount;

    private UnitProduction production;

    public void SetData(UnitProduction production)
    {
        this.production = production;
        if (Description != null)
            Description.text = string.Format(Root.I.Dictionary["UnitPremiumScreen.missingUnitPremium"], production.Text);

        if (Icon != null)
        {
            // The icon is hidden when no "_disabled" sprite exists for the unit's name.
            Sprite sprite = Resources.Load<Sprite>("uniticon_" + production.Name + "_disabled");
            if (sprite != null)
            {
                Icon.sprite = sprite;
                Icon.gameObject.SetActive(true);
            }
            else
            {
                Icon.gameObject.SetActive(false);
            }
        }

        if (PremiumAmount != null)
            PremiumAmount.text = production.Blueprint.Costs["diamonds"];
    }

    public void Close()
    {
        Hide();
        Root.I.View.Show("Production");
        updateProductionView();
    }

    public void Buy()
    {
        Hide();
        // On success the production panel is shown and rebuilt. On failure the shop is shown
        // instead, together with an error alert.
        this.production.Blueprint.Buy(() =>
        {
            updateProductionView();            
            Root.I.View.Show("Production");
            Alert.ShowTerm("UnitPremiumScreen.Buy.ok");
        }, () =>
        {
            Root.I.View.Show("Shop");
            Alert.ShowTerm("UnitPremiumScreen.Buy.error");
        });
    }

    private void updateProductionView()
    {
        Root.I.View.Show("Production");
        ProductionView view = FindObjectOfType<ProductionView>();

        if (view != null)
        {
            view.UpdateView();
        }
    }
        
        
}
