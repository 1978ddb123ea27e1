/*
 * A purchasable premium feature parsed from server JSON; Buy charges local resources first and
 * contacts the server only after that payment succeeds.
 */
using SimpleJSON;
using System;
using System.Collections.Specialized;

public class PremiumFeature
{
	public long Id;

	public string EffectName;

	public string Name;

	public int Duration;

	public JSONNode Costs;

	public PremiumFeature()
	{
	}

	public PremiumFeature(JSONNode data)
	{
		this.Id = data["id"].AsLong;
		this.EffectName = data["effectName"].Value;
		this.Name = data["name"].Value;
		this.Costs = data["costs"];
		// If there is no duration field, Duration stays 0, and UserPremiumFeature.Active treats
		// that as never expiring.
		if (data["duration"] != null)
		{
			this.Duration = data["duration"].AsInt;
		}
	}

	public void Buy(System.Action success = null, System.Action error = null)
	{
		// A failed local payment calls only error and sends nothing. The later server request
		// passes no error handler.
		if (!Root.I.Game.ResourceManager.Pay(this.Costs))
		{
			System.Action action = error;
			if (action != null)
			{
				action();
			}
		}
		else
		{
			Root.I.Backend.Pull("premium", "BuyFeature", new NameValueCollection
			{
				{
					"id",
					this.Id.ToString()
				}
			}, delegate(JSONNode response)
			{
				System.Action action = success;
				if (action != null)
				{
					action();
				}
			}, "userkey", null);
		}
	}
}
