/*
 * Immutable per-map player stats parsed from a JSON node. UserManager builds one from the
 * "mapdata" field of each UserData message and sends its fractionid with the backend filters.
 */
using SimpleJSON;

internal class MapUserData
{
	public readonly long id;
	public readonly int battlepoints;
	public readonly int basepoints;
	public readonly long mapid;
	public readonly int maxbases;
	public readonly long userid;
	public readonly long fractionid;

	public MapUserData(JSONNode node)
	{
		this.id = node["id"].AsLong;
		this.battlepoints = node["battlepoints"].AsInt;
		this.basepoints = node["basepoints"].AsInt;
		this.mapid = node["mapid"].AsLong;
		this.maxbases = node["maxbases"].AsInt;
		this.userid = node["userid"].AsLong;
		this.fractionid = node["fractionid"].AsLong;
	}
}
