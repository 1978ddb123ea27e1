/*
 * Keeps the current player's data and premium state up to date from server push messages, and
 * reacts to players going offline or being removed. The constructor subscribes each private
 * handler to a backend event, so Root.I.Backend must be ready by then. Handlers replace state
 * wholesale rather than merging it. When UserData arrives, the manager either loads a different
 * map or, on the current map, sends backend filters for map, fraction and language.
 */
using Assets.intern.scripts.backend;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using UnityEngine;

internal class UserManager
{
	private UserData userdata;

	private MapUserData mapuserdata;

	private Vector2 homeposition;

	/// <summary>
	/// Both premium arrays start empty, never null, so readers can iterate before the first message
	/// arrives.
	/// </summary>
	private UserPremiumFeature[] userPremium = new UserPremiumFeature[0];

	private PremiumFeature[] premium = new PremiumFeature[0];

	public UserData UserData
	{
		get
		{
			return this.userdata;
		}
	}

	public MapUserData MapUserData
	{
		get
		{
			return this.mapuserdata;
		}
	}

	public Vector2 HomePosition
	{
		get
		{
			return this.homeposition;
		}
	}

	public UserPremiumFeature[] UserPremium
	{
		get
		{
			return this.userPremium;
		}
	}

	public PremiumFeature[] Premium
	{
		get
		{
			return this.premium;
		}
	}

	public UserManager()
	{
		Root.I.Backend.On("UserData", this.receiveUserData, "temporary");
		Root.I.Backend.On("HomePosition", this.receiveHomePosition, "temporary");
		Root.I.Backend.On("UserPremium", this.receiveUserPremium, "temporary");
		Root.I.Backend.On("Premium", this.receivePremium, "temporary");
		Root.I.Backend.On("Offline", this.receiveOffline, "temporary");
		Root.I.Backend.On("RemoveUser", this.removeUser, "temporary");
	}

	private void receiveOffline(JSONNode data)
	{
		long userid = data["userid"].AsLong;
		// If the local player goes offline, the manager switches to the Offline view; other
		// players only lose their fleets.
		if (userid == Root.I.UserId)
		{
			Root.I.View.Switch("Offline");
			return;
		}
		foreach (Fleet fleet in Root.I.Game.FleetManager.Fleets)
		{
			if (fleet.UserId == userid)
			{
				Root.I.Game.FleetManager.Remove(fleet.Id);
			}
		}
	}

	private void removeUser(JSONNode data)
	{
		long userid = data["userid"].AsLong;
		BaseManager baseManager = Root.I.Game.BaseManager;
		FleetManager fleetManager = Root.I.Game.FleetManager;
		BattleManager battleManager = Root.I.Game.BattleManager;
		if (userid == Root.I.UserId)
		{
			Root.I.View.Switch("Offline");
			return;
		}
		foreach (Fleet fleet in Root.I.Game.FleetManager.Fleets)
		{
			if (fleet.UserId == userid)
			{
				fleetManager.Remove(fleet.Id);
			}
		}
		// Main bases have their weapons unregistered from battle and are then removed. Other bases
		// are kept and converted with zero and empty arguments.
		foreach (Base userBase in (from a in baseManager.Bases
		where a.UserId == userid
		select a))
		{
			if (userBase.BaseType == Base.EBaseType.Main)
			{
				foreach (Building building in userBase.Buildings)
				{
					foreach (BuildingWeapon weapon in building.Weapons)
					{
						battleManager.Unrigster(weapon.BattleItem);
					}
				}
				baseManager.Remove(userBase.Id);
			}
			else
			{
				userBase.Convert(0L, string.Empty, 0L);
			}
		}
	}

	private void receiveHomePosition(JSONNode data)
	{
		Transform transform = Camera.main.transform;
		// HomePosition stores y minus 25, and the camera keeps its height: x 100, y 200 gives
		// (100, 175) and puts the camera at (100, h, 175).
		this.homeposition = new Vector2(data["x"].AsFloat, data["y"].AsFloat - 25f);
		transform.position = new Vector3(this.homeposition.x, transform.position.y, this.homeposition.y);
	}

	private void receivePremium(JSONNode data)
	{
		List<PremiumFeature> list = new List<PremiumFeature>();
		foreach (JSONNode feature in data["features"].Childs)
		{
			list.Add(new PremiumFeature(feature));
		}
		this.premium = list.ToArray();
	}

	private void receiveUserPremium(JSONNode data)
	{
		List<UserPremiumFeature> list = new List<UserPremiumFeature>();
		foreach (JSONNode feature in data["features"].Childs)
		{
			list.Add(new UserPremiumFeature(feature));
		}
		this.userPremium = list.ToArray();
	}

	private void receiveUserData(JSONNode data)
	{
		this.userdata = new UserData(data);
		this.mapuserdata = new MapUserData(data["mapdata"]);
		// On a map mismatch, the other map is loaded and the method returns before any filters are
		// sent.
		if (this.userdata.mapid != Root.I.Game.MapId)
		{
			Root.I.Game.Load(this.userdata.mapid);
			return;
		}
		Root.I.Backend.SendFilters(new NameValueCollection
		{
			{
				"mapid",
				this.userdata.mapid.ToString()
			},
			{
				"fractionid",
				this.mapuserdata.fractionid.ToString()
			},
			{
				"language",
				Root.I.LanguageManager.Language
			}
		});
	}
}
