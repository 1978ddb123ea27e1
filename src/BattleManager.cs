/*
 * Keeps the battle items of the current game indexed by id, applies the server's battle events to
 * them and batches local attack requests into one server call per send interval. The "Battle",
 * "KillUnits" and "KillBuildingWeapons" handlers find items through GetById, so an item must be
 * registered for its events to have any effect. RequestAttack fills the attacks map, and Update,
 * called each frame from outside, hands that map to sendBulkAttack once nextSend has passed.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

class BattleManager
{
	private Dictionary<long, BattleItem> buildings = new Dictionary<long, BattleItem> ();
	private Dictionary<long, BattleItem> units = new Dictionary<long, BattleItem> ();
	/// <summary>
	/// Holds one pending target per attacker; a later request for the same attacker replaces the
	/// earlier target.
	/// </summary>
	private Dictionary<BattleItem, BattleItem> attacks = new Dictionary<BattleItem, BattleItem> ();

	private float sendInterval = 0.3f;
	private float nextSend;

	public BattleManager ()
	{
		Root.I.Backend.On ("Battle", battle, "temporary");
		Root.I.Backend.On ("KillUnits", killUnits, "temporary");
		Root.I.Backend.On ("KillBuildingWeapons", killBuildingWeapons, "temporary");

		ServerConfig.OnReady (delegate {
			sendInterval = ServerConfig.BATTLE_SEND_INTERVAL;
		});
	}

	public BattleItem[] Items { get { return units.Values.Concat (buildings.Values).ToArray (); } }

	/// <summary>
	/// Each damage entry names its receiver by "i" and "t" ("u" means a unit, anything else a
	/// building) and carries the receiver's value in "h". Attackers come as flat id/amount pairs in
	/// "ab" for buildings and "au" for units, so "ab":[12,30,15,10] makes building 12 attack with
	/// 30 and building 15 with 10. An entry whose receiver is not registered is skipped together
	/// with all of its attackers.
	/// </summary>
	void battle (JSONNode data)
	{
		if (data == null)
			return;

		foreach (JSONNode node in data ["damages"].Childs) {
			if (node == null || node ["i"] == null)
				continue;
			
			int id = node ["i"].AsInt;
			float damage = node ["h"].AsFloat;
			BattleItem.ItemType type = node ["t"].Value == "u" ? BattleItem.ItemType.Unit : BattleItem.ItemType.Building;
			BattleItem receiver = GetById (type, id);

			if (receiver == null)
				continue;
			
			JSONNode attackerBs = node ["ab"];
			JSONNode attackerUs = node ["au"];

			if (attackerBs != null) {
				int c = attackerBs.Count;
				for (int i = 0; i < c; i+=2) {
					long aid = attackerBs [i].AsInt;
					int ad = attackerBs [i + 1].AsInt;
					BattleItem attacker = GetById (BattleItem.ItemType.Building, aid);
					if (attacker != null) {
						attacker.Attack (receiver, ad);
					}
				}
			}
			if (attackerUs != null) {
				int c = attackerUs.Count;
				for (int i = 0; i < c; i+=2) {
					long aid = attackerUs [i].AsInt;
					int ad = attackerUs [i + 1].AsInt;
					BattleItem attacker = GetById (BattleItem.ItemType.Unit, aid);
					if (attacker != null) {
						attacker.Attack (receiver, ad);
					}
				}
			}

			receiver.ReceiveDefend (damage);

			// A zero or negative value makes every listed attacker that is registered drop its
			// current target.
			if (damage <= 0f) {
				if (attackerBs != null) {
					int c = attackerBs.Count;
					for (int i = 0; i < c; i+=2) {
						long aid = attackerBs [i].AsInt;
						BattleItem attacker = GetById (BattleItem.ItemType.Building, aid);
						if (attacker != null) {
							attacker.ClearTarget ();
						}
					}
				}
				if (attackerUs != null) {
					int c = attackerUs.Count;
					for (int i = 0; i < c; i+=2) {
						long aid = attackerUs [i].AsInt;
						BattleItem attacker = GetById (BattleItem.ItemType.Unit, aid);
						if (attacker != null) {
							attacker.ClearTarget ();
						}
					}
				}
			}
		}
	}

	void killUnits (JSONNode data)
	{
		if (data == null)
			return;

		foreach (JSONNode node in data["ids"].Childs) {
			BattleItem item = GetById (BattleItem.ItemType.Unit, node.AsLong);
			if (item != null) {
				item.Kill ();
			}
		}
	}

	public void killBuildingWeapons (JSONNode data)
	{
		if (data == null)
			return;

		foreach (JSONNode node in data["ids"].Childs) {
			BattleItem item = GetById (BattleItem.ItemType.Building, node.AsLong);
			if (item != null) {
				item.Kill ();
			}
		}
	}

	public void Update ()
	{
		// The window advances whether or not anything is pending, so a request made just after a
		// send waits up to sendInterval.
		if (this.nextSend < Time.realtimeSinceStartup) {
			nextSend = Time.realtimeSinceStartup + sendInterval;
			if (attacks.Count > 0) {
				sendBulkAttack ();
			}
		}
	}

	public void RequestAttack (BattleItem attacker, BattleItem defender)
	{
		// Ignores missing items, items whose server health is already zero or below, and pairs in
		// the same fraction.
		if (attacker == null || defender == null || attacker.ServerHealth <= 0f || defender.ServerHealth <= 0f || attacker.Container.FractionId == defender.Container.FractionId)
			return;

		lock (attacks) {
			if (!attacks.ContainsKey (attacker)) {
				attacks.Add (attacker, defender);
			} else {
				attacks [attacker] = defender;
			}
		}
	}

	public void Register (BattleItem item)
	{
		// Removing this same object first lets it register again, even under a new Id. A different
		// item already stored under that Id still makes Add throw.
		Unrigster (item);
		if (item.Type == BattleItem.ItemType.Unit) {
			lock (units) {
				units.Add (item.Id, item);
			}
		} else if (item.Type == BattleItem.ItemType.Building) {
			lock (buildings) {
				buildings.Add (item.Id, item);
			}
		}
	}

	/// <summary>
	/// Matches by reference over the values rather than by Id, so the item is found even if its Id
	/// changed after it registered.
	/// </summary>
	public void Unrigster (BattleItem item)
	{
		lock (buildings) {
			if (buildings.Count > 0) {
				long[] ids = buildings.Values.Where (a => a == item).Select (a => a.Id).ToArray ();
				foreach (long id in ids) {
					buildings.Remove (id);
				}
			}
		}
		lock (units) {
			if (units.Count > 0) {
				long[] ids = units.Values.Where (a => a == item).Select (a => a.Id).ToArray ();
				foreach (long id in ids) {
					units.Remove (id);
				}
			}
		}
	}

	/// <summary>
	/// Only the item maps are reset; pending attack requests stay in place.
	/// </summary>
	public void Clear ()
	{
		lock (buildings) {
			buildings = new Dictionary<long, BattleItem> ();
		}
		lock (units) {
			units = new Dictionary<long, BattleItem> ();
		}
	}

	/// <summary>
	/// Returns null for an unknown id and for any type other than Unit or Building.
	/// </summary>
	public BattleItem GetById (BattleItem.ItemType type, long id)
	{
		if (type == BattleItem.ItemType.Building) {
			lock (buildings) {
				if (buildings.ContainsKey (id)) {
					return buildings [id];
				}
				return null;
			}
		} else if (type == BattleItem.ItemType.Unit) {
			lock (units) {
				if (units.ContainsKey (id)) {
					return units [id];
				}
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// Candidates are registered items that have a container, belong to another fraction, are alive
	/// by server health, are not excludeTarget and lie within range of center. They are ordered
	/// weakest first, then nearest. The first one whose combined AttackPerSecound from items
	/// already targeting it does not exceed its own is chosen, so a target rated 5 that two items
	/// rated 3 each already hit (6) is passed over. If every candidate is covered, the weakest is
	/// returned.
	/// </summary>
	public BattleItem FindTarget (Vector3 center, float range, long attackerFraction, BattleItem excludeTarget)
	{
		List<BattleItem> availableTargets = new List<BattleItem> ();

		lock (buildings) {
			availableTargets.AddRange (buildings.Values.Where (a => a.Container != null && a.Container.FractionId != attackerFraction && a != excludeTarget && a.ServerHealth > 0f && Vector3.Distance (a.Container.transform.position, center) <= range));
		}
		lock (units) {
			availableTargets.AddRange (units.Values.Where (a => a.Container != null && a.Container.FractionId != attackerFraction && a != excludeTarget && a.ServerHealth > 0f && Vector3.Distance (a.Container.transform.position, center) <= range));
		}

		if (availableTargets.Count <= 0)
			return null;

		IOrderedEnumerable<BattleItem> preList = availableTargets.OrderBy (a => a.ServerHealth).ThenBy (a => Vector3.Distance (a.transform.position, center));

		BattleItem[] items = Items;
		foreach (BattleItem target in preList) {
			float cur = items.Where (a => a.CurrentTarget == target).Sum (a => a.AttackPerSecound);
			if (cur <= target.AttackPerSecound) {
				return target;
			}
		}

		return preList.FirstOrDefault ();
	}

	private void sendBulkAttack ()
	{
		// The map is swapped out before it is read, so new requests collect in a fresh map for the
		// next send.
		Dictionary<BattleItem, BattleItem> pending = attacks;
		attacks = new Dictionary<BattleItem, BattleItem> ();

		List<long> uu = new List<long> ();
		List<long> ub = new List<long> ();
		List<long> bu = new List<long> ();

		// Each pair is flattened as attacker id then defender id, grouped by type combination.
		// Unit 4 on building 9 and unit 5 on unit 7 give ub "4,9" and uu "5,7". A building
		// attacking a building fits none of the three lists and is not sent; empty lists are left
		// out of the request.
		foreach (BattleItem key in pending.Keys) {
			BattleItem value = pending [key];
			if (key.Type == BattleItem.ItemType.Unit && value.Type == BattleItem.ItemType.Unit) {
				uu.Add (key.Id);
				uu.Add (value.Id);
			} else if (key.Type == BattleItem.ItemType.Unit && value.Type == BattleItem.ItemType.Building) {
				ub.Add (key.Id);
				ub.Add (value.Id);
			} else if (key.Type == BattleItem.ItemType.Building && value.Type == BattleItem.ItemType.Unit) {
				bu.Add (key.Id);
				bu.Add (value.Id);
			}
		}

		NameValueCollection values = new NameValueCollection();

		if(uu.Count>0)
			values ["uu"] = string.Join (",", uu.Select (x => x.ToString ()).ToArray ());
		if(ub.Count>0)
			values ["ub"] = string.Join (",", ub.Select (x => x.ToString ()).ToArray ());
		if(bu.Count>0)
			values ["bu"] = string.Join (",", bu.Select (x => x.ToString ()).ToArray ());

		Root.I.Backend.RequestAPI ("battle", "Attack", values, null, null);
	}
}
