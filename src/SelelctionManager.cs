/*
 * Tracks the single selected fleet and turns clicks on bases, fleets and map positions into
 * commands for it. Selecting adds a mark scaled to the fleet's radius, and a finished move, a base
 * conversion or Deselect clear it. A base held by neither the user nor the user's fraction is
 * attacked. When it has no next target, the fleet's last unit converts it instead, if the base
 * limit, base type and gate distance allow.
 */
using UnityEngine;

class SelelctionManager
{
    private Fleet selectedFleet = null;
    private GameObject selectionMark = null;

    private int maxConvertDst = ServerConfig.MAX_CONVERTBASE_DST;

    public int MaxConvertDst
    {
        get { return maxConvertDst; }
        set { maxConvertDst = value; }
    }

    public bool RequestAction(Base target)
    {
        if (target.UserId != Root.I.Game.UserManager.UserData.id && target.FractionId != Root.I.Game.UserManager.MapUserData.fractionid)
        {
            if (selectedFleet != null)
            {
                if (target.NextTarget() == null)
                {
                    if (selectedFleet.Units.Count > 0) {
                        Unit nextUnit = selectedFleet.Units[selectedFleet.Units.Count - 1];
                        if (nextUnit != null && nextUnit.CanConvertBase && target.FractionId != selectedFleet.FractionId)
                        {
                            int maxbases = Root.I.Game.UserManager.MapUserData.maxbases;
                            
                            if (Root.I.Game.BaseManager.CountUserBases >= maxbases)
                            {
                                // Blocks when CountUserBases has reached maxbases, but the message
                                // shows maxbases - 1: with maxbases 5 and 5 bases counted, it
                                // reads 4.
                                Alert.Show(string.Format(Root.I.Dictionary["Hint.convertBaseErrorLimit"], maxbases - 1), "Ok", null);
                            }
                            else if (target.BaseType == Base.EBaseType.Main)
                            {
                                Alert.ShowTerm("Hint.convertBaseErrorMainBase");
                            }
                            else if (Vector3.Distance((target.transform.position + new Vector3(ServerConfig.BASE_GATEX, 0, ServerConfig.BASE_GATEY)), selectedFleet.transform.position) > maxConvertDst)
                            {
                                // Distance runs from the base gate, its position shifted by
                                // BASE_GATEX and BASE_GATEY on x and z, to the fleet.
                                Alert.ShowTerm("Hint.convertBaseErrorDistance");
                            }
                            else
                            {
                                // True is returned at once, while conversion and deselection wait
                                // for the fleet's stop callback.
                                selectedFleet.Stop(() =>
                                {
                                    nextUnit.ConvertBase(target);
                                    deselect();
                                });

                                return true;
                            }
                        }
                    }
                }
                else
                {
                    selectedFleet.Attack(target);
                    return true;
                }                
            }
        }

        return false;
    }

    private void deselect()
    {
        if (selectionMark != null)
        {
            MonoBehaviour.Destroy(selectionMark);
            selectionMark = null;
        }

        if (selectedFleet != null)
        {
            selectedFleet.Deselect();
        }

        selectedFleet = null;
    }

    public void RequestAction(Fleet target)
    {
        // A second click on the selected fleet deselects it. An own fleet replaces the selection,
        // and a fleet outside the user's fraction is attacked only while one is selected.
        if (selectedFleet == target)
        {
            deselect();
        }
        else if (target.UserId == Root.I.Game.UserManager.UserData.id)
        {
            Select(target);
        }
        else if (target.FractionId != Root.I.Game.UserManager.MapUserData.fractionid && selectedFleet != null)
        {
            selectedFleet.Attack(target);
        }
    }

    public bool RequestAction(Vector3 position, bool keepSelection=false)
    {
        // A fleet with a unit still moving ignores the click and false is returned. The selection
        // is read again in the callback because it may be cleared before RequestMove calls back.
        if (selectedFleet != null && !selectedFleet.UnitInMove)
        {
            selectedFleet.RequestMove(() => {
                if (selectedFleet != null)
                {
                    selectedFleet.MoveTo(position, () =>
                    {
                        if (!keepSelection)
                        {
                            deselect();
                        }                        
                    });
                }
            });

            return true;
        }

        return false;
    }

    public void Deselect(Fleet fleet=null)
    {
        // With no argument any selection is cleared; with a fleet, only if it is the selected one.
        if (selectedFleet == fleet || fleet == null)
        {
            deselect();
        }
    }

    public void Select(Fleet fleet)
    {
        deselect();

        selectedFleet = fleet;
        selectedFleet.Select();

        if (selectionMark != null)
        {
            GameObject.Destroy(selectionMark);
        }

        // The mark prefab is chosen by the fleet's FractionId, then placed half a unit above the
        // fleet and scaled to its radius on x and z.
        selectionMark = GameObject.Instantiate((GameObject)Resources.Load("selection_f" + selectedFleet.FractionId));
        selectionMark.transform.SetParent(selectedFleet.transform);
        selectionMark.transform.localPosition = new Vector3(0, 0.5f, 0);
        selectionMark.transform.localScale = new Vector3(selectedFleet.Radius, 1, selectedFleet.Radius);
    }
}
