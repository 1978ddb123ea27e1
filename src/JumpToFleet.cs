/*
 * Cycles the camera through the current user's fleets when the JumpToFleet button is released. It
 * selects each fleet it lands on, so the next move or attack click applies to that fleet.
 */
using System.Collections.Generic;
using System.Linq;

public class JumpToFleet : JumpToItem
{
    protected override float FirstMinDst
    {
        get { return ServerConfig.JUMP_FIRSTMINDST_FLEET; }
    }

    void Awake()
    {
        if (OnJump != null)
        {
            OnJump.AddListener(handleJump);
        }
    }

    protected override IEnumerable<UnityEngine.MonoBehaviour> GetItems()
    {
        long userid = Root.I.UserId;

        return Root.I.Game.FleetManager.Fleets.Where(a => a.UserId == userid).ToArray();
    }

    void handleJump(UnityEngine.MonoBehaviour fleet)
    {
        // Targets arrive typed as MonoBehaviour, and a non-Fleet cast with as would hand Select a
        // null.
        if (fleet is Fleet)
        {
            Root.I.Game.SelelctionManager.Select(fleet as Fleet);
        }
    }

    void Update()
    {
        if (UnityEngine.Input.GetButtonUp("JumpToFleet")) {
            Jump();
        }
    }
}
