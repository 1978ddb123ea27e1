using UnityEngine;

/// <summary>
/// Base of buttons that need a signed (registered) account: the click runs the action only for
/// one, otherwise it tells the player why not.
/// </summary>
public abstract class RequireSignedAccount : MonoBehaviour {
	#region Methods

	public void Click() {
		UserData user = Root.I.Game.UserManager != null ? Root.I.Game.UserManager.UserData : null;
		if (user != null && user.signed) {
			DoAction();
		} else {
			Alert.ShowTerm("Hint.requireSignedAccount");
		}
	}

	protected abstract void DoAction();

	#endregion
}
