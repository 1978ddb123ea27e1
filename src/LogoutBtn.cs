/*
 * Logging out replaces the backend user key with "-" and returns to the Welcome view.
 */
using UnityEngine;

public class LogoutBtn : RequireSignedAccount {
	#region Heritage

	protected override void DoAction() {
		Root.I.Backend.Userkey = "-";
		
		Root.I.View.Switch ("Welcome");
	}

	#endregion
}
