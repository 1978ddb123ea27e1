/*
 * Jumps the camera to the current user's main base, cycling if there are several, when the
 * JumpToMainBase button is released. The OnJump listener hides every building menu after each
 * jump.
 */
using System.Collections.Generic;
using System.Linq;

public class JumpToMainBase : JumpToItem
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

        return Root.I.Game.BaseManager.Bases.Where(a => a.UserId == userid && a.BaseType == Base.EBaseType.Main).ToArray();
    }

    void Update()
    {
        if (UnityEngine.Input.GetButtonUp("JumpToMainBase"))
        {
            Jump();
        }
    }
}
