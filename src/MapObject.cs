/*
 * Holds one placed map object. Receive copies its name, id, radius and solidity from server data
 * and places it: server x and y become world x and z on the y = 0 plane, and rotation turns it
 * about the vertical axis.
 */
using UnityEngine;
using SimpleJSON;

class MapObject : MonoBehaviour {
	#region Proerties

	/// <summary>
	/// Serialized so that objects placed in a scene keep their data id for MapObjectManager.Upload.
	/// </summary>
	[SerializeField]
	private long mapobjectdataid;
	private string name;
	private long id;
	private int radius;
	private bool solid;

	public string Name {
		get {
			return name;
		}
	}

	public long Id {
		get {
			return id;
		}
	}

	public int Radius {
		get {
			return radius;
		}
	}

	public long MapObjectDataId {
		get {
			return mapobjectdataid;
		}
	}

	public bool Solid {
		get {
			return solid;
		}
	}

	#endregion
	#region Methods

	public void Receive(JSONNode data) {
		name = data["mapobjectdata"]["name"].Value;
		id = data["id"].AsLong;
		float x = data["x"].AsFloat;
		float y = data["y"].AsFloat;
		float rot = data["rotation"].AsFloat;
		radius = data["mapobjectdata"]["radius"].AsInt;
		solid = data["mapobjectdata"]["solid"].AsBool;
		mapobjectdataid = data["mapobjectdataid"].AsLong;

		gameObject.name = id.ToString();
		transform.position = new Vector3 (x, 0, y);
		transform.localRotation = Quaternion.Euler (0, rot, 0);
	}

	#endregion
}
