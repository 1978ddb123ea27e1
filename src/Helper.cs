using UnityEngine;

/// <summary>
/// Hilfsfunktionen
/// </summary>
class Helper {
	#region Objekt Erstellung
	
	/// <summary>
	/// Erstellt eine neue Instanz eines Prefabs
	/// </summary>
	/// <returns>Die Instanz</returns>
	/// <param name="prefab">Prefab Pfad</param>
	public static GameObject Init(string prefab)
	{
        // The path is relative to a Resources folder, without file extension. A missing prefab
        // gives null, not an exception.
        GameObject res = Resources.Load<GameObject>(prefab);

		if (res == null)
		{
			return null;
		}

		return GameObject.Instantiate(res);
	}
	
	/// <summary>
	/// Erstellt eine neue Instanz eines Prefabs
	/// </summary>
	/// <returns>Die Instanz</returns>
	/// <param name="prefab">Prefab Pfad</param>
	/// <param name="parent">Parent</param>
	public static GameObject Init(string prefab, Transform parent)
	{
		GameObject result = Init(prefab);
		
		if (result != null)
		{
			// SetParent keeps the world transform, which changes localScale under a scaled parent.
			// The scale is then reset to one, while position stays in world space.
			result.transform.SetParent(parent);
			result.transform.localScale = Vector3.one;
		}
		
		return result;
	}
	
	/// <summary>
	/// Erstellt eine neue Instanz eines Prefabs
	/// </summary>
	/// <returns>Die Instanz</returns>
	/// <param name="prefab">Prefab Pfad</param>
	/// <param name="parent">Parent</param>
	public static T Init<T>(string prefab, Transform parent) where T : Behaviour
	{
		GameObject result = Init(prefab, parent);
		// Precondition: the prefab path must resolve. This yields null when the instance has no T.
		return result.GetComponent<T>();
	}
	
	/// <summary>
	/// Erstellt einen Sprite Renderer auf der angegebenen Position
	/// </summary>
	/// <returns>The sprite.</returns>
	/// <param name="file">File.</param>
	/// <param name="position">Position.</param>
	/// <param name="layer">Layer.</param>
	public static SpriteRenderer InitSprite(string file, Transform parent, Vector3 position, Vector3 rotation, Vector3 scale, int layer)
	{
		GameObject obj = new GameObject();
		SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
		
		// Parent is set first, so the scale and position below are local to it. The rotation is
		// applied in world space.
		obj.transform.SetParent(parent);		
		renderer.sprite = Resources.Load<Sprite>(file);		
		
		obj.transform.localScale = scale;
		obj.transform.localPosition = position;
		obj.transform.rotation = Quaternion.Euler(rotation);
		
		obj.layer = layer;
		
		return renderer;
	}
	
	#endregion
	
	#region Sichtbarkeit
	
	/// <summary>
	/// Setzt eine Komponente als aktiv/inaktiv falls möglich 
	/// </summary>
	/// <param name="t">Zu ändernde Komponente</param>
	/// <param name="active">Komponente anzeigen/verbergen</param>
	public static void SetActive<T>(Component t, bool active) where T : Component
	{
		if (t == null || t.gameObject == null)
		{
			return;
		}
		
		// Gesuchte Komponente suchen
		T component = t.GetComponent<T>();
		
		// Only a T on t's own GameObject is toggled. A component that is neither Renderer nor
		// Behaviour is left unchanged.
		if (component != null)
		{
			// Renderer (Mesh, etc...)
			if (component is Renderer)
			{
				(component as Renderer).enabled = active;
			}
			
			// Behavior (Collider, etc...)
			if (component is Behaviour)
			{
				(component as Behaviour).enabled = active;
			}
		}
	}
	
	/// <summary>
	/// Setzt ein Objekt als aktiv/inaktiv falls möglich 
	/// </summary>
	/// <param name="t">Zu ändernde Komponente</param>
	/// <param name="active">Komponente anzeigen/verbergen</param>
	public static void SetActive(Component t, bool active)
	{
		if (t == null || t.gameObject == null)
         {
             return;
         }
		
		t.gameObject.SetActive(active);
		
	}
	#endregion
	
	#region Touch Überwachung
	
	/// <summary>
	/// Eingabefokus Checkintervall
	/// </summary>
	static float lastInputFocusUpdate;
	
	/// <summary>
	/// Input Feld mit Eingabefokus vorhanden
	/// </summary>
	static bool inputFocused = false;
	
	/// <summary>
	/// Prüft, ob gerade ein Input Feld Fingabefokus hat
	/// </summary>
	/// <returns><c>true</c>, wenn Eingabefokus vorhanden ist, ansonsten <c>false</c>.</returns>
	public static bool IsInputFieldFocused()
	{
		// Bereits gecacht?
		if (Helper.lastInputFocusUpdate > Time.time - 1f)
		{
			// Ergebnis vom letzten mal zurückgeben
			return Helper.inputFocused;
		}
		
		// Caching aktualisieren
		Helper.lastInputFocusUpdate = Time.time;
		
		// Alle Input Felder holen
		UnityEngine.UI.InputField[] inputFields = GameObject.FindObjectsOfType<UnityEngine.UI.InputField>();
		
		// Nach eingabefokus in einem Feld überprüfen
		foreach(UnityEngine.UI.InputField inputField in inputFields)
		{
			// The scan runs at most once per second of Time.time, and calls in between return the
			// cached answer. A focus change can therefore show up a second late. Only active
			// fields are found.
			if (inputField.isFocused)
			{
				// Eingabe fokus gefunden
				Helper.inputFocused = true;
				return true;
			}
		}
		
		// Kein Eingabefokus
		Helper.inputFocused = false;
		return false;
	}
	
	#endregion
	
	#region Gestaltung
	
	/// <summary>
	/// Formatiert ein Datum
	/// </summary>
	/// <returns>Formatierter String</returns>
	/// <param name="date">Das zu formatierende Datum</param>
	public static string FormatDate(int date)
	{	
		// date counts seconds since the Unix epoch. The epoch is taken as UTC and moved to local
		// time first, so local wall time is shown.
		System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
		dt = dt.AddSeconds(date);
		
		System.DateTime now = System.DateTime.Now;
		
		// Today means the same local calendar day, not the last 24 hours.
		if (now.Day == dt.Day && now.Month == dt.Month && now.Year == dt.Year)
		{
			// The dictionary text receives {0} hour and {1} minute.
			return string.Format(Root.I.Dictionary["DateTime.dateToday"], fillDigits(dt.Hour, 2), fillDigits(dt.Minute, 2));	
		}
		else
		{
			// Arguments are {0} day, {1} month, {2} year, {3} hour and {4} minute. Four-digit
			// years pass the padding unchanged.
			return string.Format(Root.I.Dictionary["DateTime.date"], fillDigits(dt.Day, 2), fillDigits(dt.Month, 2), fillDigits(dt.Year, 2), fillDigits(dt.Hour, 2), fillDigits(dt.Minute, 2));
		}
	}
	
	/// <summary>
	/// Formatiert ein Intervall
	/// </summary>
	/// <returns>Formatierter String</returns>
	/// <param name="interval">Das zu formatierende Intervall in Sekunden</param>
	public static string FormatInterval(double interval)
	{
		string dayUnit = Root.I.Dictionary["DateTime.timeShortDay"];
		string hourUnit = Root.I.Dictionary["DateTime.timeShortHour"];
		string minuteUnit = Root.I.Dictionary["DateTime.timeShortMinute"];
		string secondUnit = Root.I.Dictionary["DateTime.timeShortSecond"];
		
		// Shows the largest non-zero unit and the one below it, truncating the rest. For example,
		// 90061 s becomes 1 day 01 hours.
		System.TimeSpan ts = System.TimeSpan.FromSeconds(interval);
		
		if (ts.Days > 0)
		{
			return ts.Days + dayUnit + " " + fillDigits(ts.Hours, 2) + hourUnit;
		}
		else if (ts.Hours > 0)
		{
			return ts.Hours + hourUnit + " " + fillDigits(ts.Minutes, 2) + minuteUnit;
		}
		else if (ts.Minutes > 0)
		{
			return ts.Minutes + minuteUnit + " " + fillDigits(ts.Seconds, 2) + secondUnit;
		}
		else
		{
			return ts.Seconds + secondUnit;
		}
	}
	
	/// <summary>
	/// Formatiert eine Zahl für die lesbarkeit
	/// </summary>
	/// <returns>Formatierter String</returns>
	/// <param name="number">Anzahl</param>
	public static string FormatNumber(double number)
	{
		char seperator = Root.I.Dictionary["Number.groupSeparator"][0];
		int maxGroups = ServerConfig.NUMBER_MAX_GROUP;
		
		// Floored first, so no decimals appear. For example, -1.5 becomes -2.
		double floored = System.Math.Floor(number);
		// With zero decimal digits the separator marks only groups of three, which the split below
		// relies on.
		string result = floored.ToString("N", new System.Globalization.NumberFormatInfo()
		           {
			NumberGroupSeparator = seperator.ToString(),
			NumberDecimalDigits = 0
		});
		
		string[] splitted = result.Split(seperator);
		// Up to maxGroups + 1 groups are shown in full. Beyond that the first maxGroups groups are
		// kept and Number.ext plus the dropped count is appended. With maxGroups 2, 1,234,567,890
		// becomes 1,234 plus Number.ext2.
		if (splitted.Length > maxGroups + 1)
		{
			int ext = splitted.Length - maxGroups;
			
			string shortened = string.Empty;
			for(int i = 0; i < maxGroups; i++)
			{
				if(i > 0)
					shortened += seperator;
				
				shortened += splitted[i];
			}
			
			
			return shortened + " " + Root.I.Dictionary["Number.ext" + ext];
		}
		
		return result;
	}
	
	/// <summary>
	/// Füllt bis zu den angegebenen Stellen mit vorangestellten Nullen auf
	/// </summary>
	/// <param name="value">Der Wert</param>
	/// <param name="digits">Anzahl Stellen</param>
	static string fillDigits(int value, int digits = 2)
	{
		string result = value.ToString();
		
		while(result.Length < digits)
		{
			// With the default of 2 digits, 7 becomes 07.
			result = "0" + value;
		}
		
		return result;
	}
	
	#endregion

    #region Browser

    /// <summary>
    /// Eine URL im Browser öffnen
    /// </summary>
    public static void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    #endregion
}
