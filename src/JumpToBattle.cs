/*
 * Cycles the camera through the current user's fleets that are in battle when the
 * JumpToFleetBattle button is released. The fleet set is read again on every jump.
 */
using System.Collections.Generic;
using System.Linq;

public class JumpToBattle : JumpToItem
{

    protected override float FirstMinDst
    {
        get { return ServerConfig.JUMP_FIRSTMINDST_FLEET; }
    }

    protected override IEnumerable<UnityEngine.MonoBehaviour> GetItems()
    {
        long userid = Root.I.UserId;

        return Root.I.Game.FleetManager.Fleets.Where(a => a.UserId == userid && a.InBattle).ToArray();
    }

    void Update()
    {
        if (UnityEngine.Input.GetButtonUp("JumpToFleetBattle"))
        {
            Jump();
        }
    }
}
