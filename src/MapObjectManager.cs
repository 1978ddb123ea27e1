/*
 * Keeps the current map's objects. A "MapObjects" message clears the container and rebuilds one
 * prefab instance per complete entry. Upload sends every MapObject found in the scene back to the
 * server as a JSON list. The list is rebuilt under a lock on itself, and MapObejcts hands out a
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SimpleJSON;
using UnityEngine;

class MapObjectManager : ContainerManager {
	private List<MapObject> mapObjects = new List<MapObject>();

	#region Construct

	public MapObjectManager (): base("MapObjectsContainer")
	{
		Root.I.Backend.On("MapObjects", receiveMapObjects, "temporary");
	}

	#endregion
	#region Properties

	public MapObject[] MapObejcts {
		get {
			return mapObjects.ToArray();
		}
	}

	#endregion
	#region Methode

	public void Upload(){
		// The JSON is built by hand. After the opening bracket, the length exceeds 2 only once an
		// object has been written, so commas fall between objects.
		String json = "[";
		
		foreach (MapObject obj in GameObject.FindObjectsOfType(typeof(MapObject))) {
			if (json.Length > 2) {
				json += ",";
			}
			json += "{\"maptypeid\": 1,";
			json += "\"mapobjectdataid\": " + obj.MapObjectDataId + ",";
			// Invariant culture keeps the decimal separator a dot whatever the machine locale; x
			// and y are rounded to whole numbers.
			json += "\"rotation\": " + obj.transform.localRotation.eulerAngles.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
			json += "\"x\": " + Mathf.RoundToInt(obj.transform.position.x) + ",";
			json += "\"y\": " + Mathf.RoundToInt(obj.transform.position.z) + "}";
		}
		json += "]";	
		
		NameValueCollection query = new NameValueCollection ();
		query.Add ("json", json);

		Root.I.Backend.RequestAPI ("map", "UpdateMapObjects", query, delegate(JSONNode response) {
			Alert.Show("done", "Ok");
		});
	}

	private void receiveMapObjects(JSONNode data) {
		if (Container == null) {
			throw new Exception("MapObjectsContainer not found");
		}

		data = data ["objects"];
		lock (mapObjects) {
			Clear ();
			mapObjects.Clear ();
			
			foreach (JSONNode mapobject in data.Childs) {
				createMapObject (mapobject);
			}
		}
	}

	private void createMapObject(JSONNode data) {
		JSONNode mapobjectdata = data ["mapobjectdata"];

		// Entries missing any required field are skipped silently.
		if (mapobjectdata == null || mapobjectdata ["name"] == null || mapobjectdata ["radius"] == null || mapobjectdata ["solid"] == null  || data ["id"] == null || data ["x"] == null || data ["y"] == null) {
			return;		
		}

		// The prefab is chosen by object name; a name without a mapobject_ resource is skipped too.
		string prefabname = "mapobject_" + mapobjectdata["name"].Value;
		GameObject prefab = Resources.Load<GameObject> (prefabname);
		if (prefab == null) {
			return;
		}
		GameObject go = GameObject.Instantiate (prefab);	

		go.transform.SetParent (Container.transform);

		MapObject mapobj = go.GetComponent<MapObject>();
		if (mapobj == null) {
			// A prefab without a MapObject component gets one added.
			mapobj = go.AddComponent<MapObject>();
		}
		
		mapobj.Receive (data);
		
		mapObjects.Add (mapobj);
	}
	#endregion
}
