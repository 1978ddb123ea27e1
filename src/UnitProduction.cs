/*
 * Holds one production entry's data, and looks up its premium blueprint and its localized name
 * through the game's global root.
 */
using System.Collections.Generic;
using System.Linq;

public class UnitProduction
{
    public SimpleJSON.JSONNode Costs;
    public long UnitDataId;
    public int RequiredStep;
    public long RequiredBlueprint;
    public string Name;
    public long Id;

    public PremiumFeature Blueprint
    {
        get
        {
            PremiumFeature[] blueprints = Root.I.Game.UserManager.Premium;
            if (blueprints.Length <= 0) return null;

            // When several user premium features share this id, the last one in the array is
            // returned.
            return (from PremiumFeature a in blueprints where a.Id == RequiredBlueprint select a).Last<PremiumFeature>();

        }
    }

    public string Text
    {
        get
        {
            return Root.I.Dictionary["UnitName." + Name];
        }
    }
}
