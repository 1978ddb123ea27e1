/*
 * A premium feature the user has bought, linked by id to UserManager's Premium list.
 */
using SimpleJSON;
using System.Linq;

internal class UserPremiumFeature
{
	public long Id;

	public int Budydate;

	public long Userid;

	public long Premiumfeatureid;

	public UserPremiumFeature()
	{
	}

	public UserPremiumFeature(JSONNode data)
	{
		this.Id = data["id"].AsLong;
		this.Budydate = data["buydate"].AsInt;
		this.Userid = data["userid"].AsLong;
		this.Premiumfeatureid = data["premiumfeatureid"].AsLong;
	}

	public PremiumFeature Feature
	{
		get
		{
			// Last throws if no loaded feature has this id, for example before the Premium message
			// arrives.
			return (from a in Root.I.Game.UserManager.Premium
			where a.Id == this.Premiumfeatureid
			select a).Last<PremiumFeature>();
		}
	}

	public bool Active
	{
		get
		{
			// A Duration of 0 or less never expires. A feature bought at 1000 with duration 3600
			// stays active while ServerTime is below 4600.
			return this.Feature.Duration <= 0 || Root.I.Backend.ServerTime < this.Budydate + this.Feature.Duration;
		}
	}
}
