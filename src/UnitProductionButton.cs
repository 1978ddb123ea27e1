/*
 * Drives one production button: Prepare fills the cost labels, the localized name and the icon,
 * and Click starts production. Click first checks the blueprint and opens the premium view if the
 * user lacks it. It then needs the producible flag and a successful payment. Only then does it
 * fire OnStartProduction, send a "Produce" request, hide the panel and give the building a loading
 * task.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Specialized;
using UnityEngine.Events;

class UnitProductionButton : MonoBehaviour
{
    UnitProduction production;
    Building building;

    public CostsLabel[] CostsLabels;
    public Text NameLabel;
    public Image UnitIcon;

    private bool canProduce;

    public UnityEvent OnStartProduction;

    public void Prepare(UnitProduction production, Building building, bool enabled)
    {

        this.production = production;
        this.building = building;
        this.canProduce = enabled;

        if(CostsLabels != null)
        foreach (CostsLabel l in CostsLabels)
        {
            l.SetCosts(production.Costs);
        }

        if(NameLabel != null)
        NameLabel.text = production.Text;

        if (UnitIcon != null)
        {
            // Only the icon variant depends on the flag. A missing sprite hides the image instead
            // of keeping the previous sprite.
            string suffix = enabled ? string.Empty : "_disabled";
            Sprite sprite = Resources.Load<Sprite>("uniticon_" + production.Name + suffix);
            if(sprite != null)
            {
                UnitIcon.sprite = sprite;
            }
            else
            {
                UnitIcon.gameObject.SetActive(false);
            }
        }
    }

    public void Click()
    {
        if (production == null || !check()) return;

        // Short-circuiting means Pay runs only when canProduce is true, so a disabled button never
        // takes resources.
        if (!canProduce || !Root.I.Game.ResourceManager.Pay(production.Costs)) return;

        if (OnStartProduction != null)
            OnStartProduction.Invoke();

        NameValueCollection data = new NameValueCollection();
        data["buildingid"] = building.Id + "";
        data["refid"] = production.Id + "";
        Root.I.Backend.Pull("building", "Produce", data, null, "userkey");

        Root.I.View.Hide("Production");

        building.AddLoadingTask("production");
    }

    private bool check()
    {
        // A RequiredBlueprint of zero or less means the unit needs no blueprint.
        if (production.RequiredBlueprint > 0 
            && Root.I.Game.UserManager.UserPremium.Count((UserPremiumFeature a) => a.Premiumfeatureid == production.RequiredBlueprint) <= 0)
        {
            Root.I.View.Hide("Production");
            Root.I.View.Show("UnitPremiumView");
            UnitPremiumView view = FindObjectOfType<UnitPremiumView>();
            if(view != null)
            {
                view.SetData(production);
            }
            return false;
        }

        return true;
    }

}
