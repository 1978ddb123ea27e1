/*
 * Turns a building's weapon into a battle target whose state comes from server JSON. It is
 * registered with the battle manager while alive and swaps its materials between live and dead
 * looks. Receive stores the data and subscribes to "respawn" messages for this id, and it sets the
 * alive state only on the first load. After that, Die and the respawn handler switch it. The
 * health bar counts down to the respawn time, capped by any running build task. When a building's
 * last living weapon dies and the conditions hold, its base shows a convert hint.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class BuildingWeapon : MonoBehaviour, IBattleItemContainer, IBattleObject {
	private long id;
	private BattleItem battleItem;
	private Building building;
	private bool alive;
	private bool dataLoaded;
	private double respawnDate;
	private float respawnduration;
	public int Location;
	public MaterialChanger[] DeadMaterial = new MaterialChanger[0];
	public MaterialChanger[] LiveMaterial = new MaterialChanger[0];

	public long Id {
		get { return id; }
	}

	/// <summary>
	/// Returns 0 until Receive has supplied a building that has a base.
	/// </summary>
	public long FractionId {
		get {
			if(building != null && building.Base != null) {
				return building.Base.FractionId;
			}
			return 0;
		}
	}

	public long UserId {
		get {
			if(building != null && building.Base != null) {
				return building.Base.UserId;
			}
			return 0;
		}
	}

    public BattleItem.ItemType ContainsType {
        get { return BattleItem.ItemType.Building; }
    }

    public BattleItem BattleItem {
        get { return battleItem; }
    }

	/// <summary>
	/// Has no null check, so it needs Receive to have set the building first.
	/// </summary>
	public FogOfWarItem FogOfWarItem {
		get {
			return building.Base.FogOfWarItem;
		}
	}
	
	void Awake() {
		battleItem = GetComponent<BattleItem>();
	}

	public BattleItem NextTarget() {
		if(battleItem != null && battleItem.Health > 0) {
			return battleItem;
		} else {
			return null;
		}
	}

	public void Receive (JSONNode weaponData, Building building) {
		id = weaponData["id"].AsLong;
		respawnDate = weaponData["deadtime"].AsDouble;
		respawnduration = weaponData["respawnduration"].AsFloat;
		this.building = building;
		if (battleItem == null) {
			battleItem = GetComponent<BattleItem>();
		}
		battleItem.SetData(weaponData, this, this);

		// The old handler is removed before a new one is added for the current id.
		Root.I.Backend.Off(respawn);
		Root.I.Backend.OnId("respawn", respawn, id, "temporary");
		
		// Health decides the alive state on the first load only; later updates leave it to Die and
		// respawn.
		if(!dataLoaded) {
			dataLoaded = true;
			setAlive(weaponData["health"].AsFloat > 0);
		}

		updateRespawnCountdown();
	}
	
	private void setAlive(bool alive) {
		if(alive) {
			foreach(MaterialChanger material in LiveMaterial) {
				material.Apply();
			}
			Root.I.Game.BattleManager.Register(battleItem);
		} else {
			foreach(MaterialChanger material in DeadMaterial) {
				material.Apply();
			}
			Root.I.Game.BattleManager.Unrigster(battleItem);
		}
		this.alive = alive;

		updateRespawnCountdown();
	}

	private void updateRespawnCountdown() {
		// A respawnDate of 0 or less means no countdown is set.
		if(battleItem != null && respawnDate > 0 && battleItem.HealthBar != null) {
			var task = building.GetTask("build");
			if(task != null) {
				// Example: ServerTime 1000, 30 seconds left on the build task and respawnDate 1100
				// give a countdown of 1030.
				battleItem.HealthBar.CountdownTimeout = Math.Min(Root.I.Backend.ServerTime + task.TimeLeft, respawnDate);
			} else {
				battleItem.HealthBar.CountdownTimeout = respawnDate;
			}
		}
	}

	private void respawn(JSONNode data) {
		setAlive(true);
		BattleItem.SetMaxHealth();
	}

	public void Die() {
		respawnDate = Root.I.Backend.ServerTime + respawnduration;
		setAlive(false);

		// Returns early while any weapon of the building is still alive with health; this one was
		// just marked dead.
		foreach(var weapon in building.Weapons) {
			if(weapon.battleItem.Health > 0 && weapon.alive) {
				return;
			}
		}

		// The hint needs all of these: this user made the last hit, and the base belongs to
		// another user and faction, is a Resource base, and the user still has room for more
		// bases.
		if(battleItem.LastAttackerUserId == Root.I.Game.UserManager.UserData.id && building.Base.UserId != Root.I.Game.UserManager.UserData.id && building.Base.FractionId != Root.I.Game.UserManager.MapUserData.fractionid && building.Base.BaseType == Base.EBaseType.Resource && Root.I.Game.BaseManager.CountUserBases < Root.I.Game.UserManager.MapUserData.maxbases) {
			building.Base.ShowConvertHint();
		}
	}
}
