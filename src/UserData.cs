/*
 * Read-only user summary parsed from a payload that has "user" and "home" sections.
 */
using SimpleJSON;

internal class UserData
{
	public readonly long id;
	public readonly string name;
	public readonly int league;
	public readonly long mapid;
	public readonly bool signed;

	public UserData(JSONNode node)
	{
		// home is read before node is rebound to "user". signed is true only for the exact string
		// "true".
		JSONNode home = node["home"];
		node = node["user"];
		this.id = node["id"].AsLong;
		this.name = node["username"].Value;
		this.league = home["League"].AsInt;
		this.mapid = node["mapid"].AsLong;
		this.signed = (node["externalRegistered"].Value == "true");
	}
}
