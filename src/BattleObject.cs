/*
 * Relays Unity's per-frame Update to the game's BattleManager, which is not a component itself,
 * whenever the game and its manager exist.
 */
using UnityEngine;

class BattleObject : MonoBehaviour
{
	void Update ()
	{
		if (Root.I.Game != null && Root.I.Game.BattleManager != null) {
			Root.I.Game.BattleManager.Update ();
		}
	}
}
