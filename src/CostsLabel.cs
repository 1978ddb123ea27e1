/*
 * Shows one resource's amount from a JSON cost object, hiding the amount label and the optional
 * icon when that resource is missing or not above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class CostsLabel : MonoBehaviour
{
    public Text AmountLabel;
    public GameObject Icon;

    public string ResourceName;

    public void SetCosts(SimpleJSON.JSONNode costs)
    {
        // A null costs node changes nothing, so both objects keep whatever visibility they already
        // had.
        if (costs != null)
        {
            if (costs[ResourceName] != null && costs[ResourceName].AsDouble > 0)
            {
                AmountLabel.text = Helper.FormatNumber(costs[ResourceName].AsDouble);
                AmountLabel.gameObject.SetActive(true);
                if (Icon != null)
                    Icon.gameObject.SetActive(true);
            }
            else
            {
                AmountLabel.gameObject.SetActive(false);
                if (Icon != null)
                    Icon.gameObject.SetActive(false);
            }
        }
    }

}
