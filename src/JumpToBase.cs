/*
 * Cycles the camera through the current user's bases when the JumpToBase button is released. It
 * uses the base distance threshold, and the OnJump listener hides every building menu after each
 * jump.
 */
using System.Collections.Generic;
using System.Linq;

public class JumpToBase : JumpToItem
{

    protected override float FirstMinDst
    {
        get { return ServerConfig.JUMP_FIRSTMINDST_BASE; }
    }

    void Awake()
    {
        if (OnJump != null)
        {
            OnJump.AddListener(hideBuildingMenu);
        }
    }

    protected override IEnumerable<UnityEngine.MonoBehaviour> GetItems()
    {
        long userid = Root.I.UserId;

        return Root.I.Game.BaseManager.Bases.Where(a => a.UserId == userid).ToArray();
    }

    void Update()
    {
        if (UnityEngine.Input.GetButtonUp("JumpToBase")) {
            Jump();
        }
    }
}
