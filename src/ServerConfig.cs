using System;
using System.Collections.Generic;

/// <summary>
/// Client Konfiguration
/// </summary>
class ServerConfig
{
    /// <summary>
    /// Gibt an, ob die Client Konfiguration bereits geladen wurde
    /// </summary>
    bool ready = false;

    /// <summary>
    /// Entry Liste
    /// </summary>
    Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

    /// <summary>
    /// Konstruktor
    /// </summary>
    public ServerConfig()
    {
		// Each Config message from the backend is merged into entries by receive.
		Root.I.Backend.On("Config", receive, "fixed");
    }

    #region Events
    /// <summary>
    /// Static, so callbacks added before the configuration instance exists are kept and run on its
    /// first load. Callbacks are never removed, so each one runs again on every later Config
    /// message.
    /// </summary>
    static List<Action> readyListeners = new List<Action>();  
	#endregion  
          
	#region Properties
    /// <summary>
    /// Gibt an, ob die Client Konfiguration bereits geladen wurde
    /// </summary>
    public bool Ready { get { return ready; } }
    /// <summary>
    /// Gibt den Entry mit dem spezifizierten Namen zurück
    /// </summary>
    /// <param name="name">Der name</param>
    public Entry this[string name]
    {
        get
        {
            // Shares the lock used by receive, so a lookup never sees the dictionary halfway
            // through an update.
            lock (entries)
            {
                if (entries.ContainsKey(name))
                {
                    return entries[name];
                }
                else
                {
                    // A missing name yields a new Entry holding string.Empty instead of null, so
                    // the static accessors never dereference null. The typed conversion then
                    // decides the result.
                    return new Entry(string.Empty);
                }
            }
        }
    }
	#endregion
    
     #region Entries

    /// <summary>
    /// MOVE_COSTS_CHECK_FACTOR
    /// </summary>
    public static float MOVE_COSTS_CHECK_FACTOR { get { return Root.I.ServerConfig["MOVE_COSTS_CHECK_FACTOR"].AsFloat; } }

    /// <summary>
    /// MOVE_REQUEST_TIMEOUT
    /// </summary>
    public static float MOVE_REQUEST_TIMEOUT { get { return Root.I.ServerConfig["MOVE_REQUEST_TIMEOUT"].AsFloat; } }
    

    /// <summary>
    /// AD_PAYMENT_APP_ID_IOS
    /// </summary>
    public static string AD_PAYMENT_APP_ID_IOS { get { return Root.I.ServerConfig["AD_PAYMENT_APP_ID_IOS"].AsString; } }

    /// <summary>
    /// AD_PAYMENT_APP_ID_ANDROID
    /// </summary>
    public static string AD_PAYMENT_APP_ID_ANDROID { get { return Root.I.ServerConfig["AD_PAYMENT_APP_ID_ANDROID"].AsString; } }

    /// <summary>
    /// AD_PAYMENT_APP_ID_WIN
    /// </summary>
    public static string AD_PAYMENT_APP_ID_WIN { get { return Root.I.ServerConfig["AD_PAYMENT_APP_ID_WIN"].AsString; } }
    

    /// <summary>
    /// TIMESYNC_INTERVAL
    /// </summary>
    public static double TIMESYNC_INTERVAL { get { return Root.I.ServerConfig["TIMESYNC_INTERVAL"].AsDouble; } }
    

    /// <summary>
    /// BASE_RADIUS
    /// </summary>
    public static int BASE_RADIUS { get { return Root.I.ServerConfig["BASE_RADIUS"].AsInt; } }

    /// <summary>
    /// BASE_VIEW_RANGE
    /// </summary>
    public static int BASE_VIEW_RANGE { get { return Root.I.ServerConfig["BASE_VIEW_RANGE"].AsInt; } }

    /// <summary>
    /// GRID_EXTENSION
    /// </summary>
    public static int GRID_EXTENSION { get { return Root.I.ServerConfig["GRID_EXTENSION"].AsInt; } }

    /// <summary>
    /// In wie viele Segmente wird ein Pfad unterteilt?
    /// </summary>
    public static int PATH_SEGMENT_SIZE { get { return Root.I.ServerConfig["PATH_SEGMENT_SIZE"].AsInt; } }

    /// <summary>
    /// PATH_CURRENT_TARGET_UPDATE_INTERVAL
    /// </summary>
    public static int PATH_CURRENT_TARGET_UPDATE_INTERVAL { get { return Root.I.ServerConfig["PATH_CURRENT_TARGET_UPDATE_INTERVAL"].AsInt; } }

    /// <summary>
    /// MAX_CONVERTBASE_DST
    /// </summary>
    public static int MAX_CONVERTBASE_DST { get { return Root.I.ServerConfig["MAX_CONVERTBASE_DST"].AsInt; } }
    

    /// <summary>
    /// ATTACK_ALERT_UPDATE_INTERVAL
    /// </summary>
    public static float ATTACK_ALERT_UPDATE_INTERVAL { get { return Root.I.ServerConfig["ATTACK_ALERT_UPDATE_INTERVAL"].AsFloat; } }

    /// <summary>
    /// ATTACK_ALERT_ATTACK_INTERVAL
    /// </summary>
    public static float ATTACK_ALERT_ATTACK_INTERVAL { get { return Root.I.ServerConfig["ATTACK_ALERT_ATTACK_INTERVAL"].AsFloat; } }

    /// <summary>
    /// BATTLE_SEND_INTERVAL
    /// </summary>
    public static float BATTLE_SEND_INTERVAL { get { return Root.I.ServerConfig["BATTLE_SEND_INTERVAL"].AsFloat; } }

    /// <summary>
    /// AUTO_RECONNECT_TIMEOUT
    /// </summary>
    public static float AUTO_RECONNECT_TIMEOUT { get { return Root.I.ServerConfig["AUTO_RECONNECT_TIMEOUT"].AsFloat; } }

    /// <summary>
    /// KEEPALIVE_SEND_INTERVAL
    /// </summary>
    public static float KEEPALIVE_SEND_INTERVAL { get { return Root.I.ServerConfig["KEEPALIVE_SEND_INTERVAL"].AsFloat; } }

    /// <summary>
    /// CONNECTION_TIMEOUT
    /// </summary>
    public static float CONNECTION_TIMEOUT { get { return Root.I.ServerConfig["CONNECTION_TIMEOUT"].AsFloat; } }

    /// <summary>
    /// JUMP_FIRSTMINDST_FLEET
    /// </summary>
    public static float JUMP_FIRSTMINDST_FLEET { get { return Root.I.ServerConfig["JUMP_FIRSTMINDST_FLEET"].AsFloat; } }
    
    /// <summary>
    /// JUMP_FIRSTMINDST_BASE
    /// </summary>
    public static float JUMP_FIRSTMINDST_BASE { get { return Root.I.ServerConfig["JUMP_FIRSTMINDST_BASE"].AsFloat; } }
    

    /// <summary>
    /// BASE_GATEX
    /// </summary>
    public static float BASE_GATEX { get { return Root.I.ServerConfig["BASE_GATEX"].AsFloat; } }

    /// <summary>
    /// BASE_GATEY
    /// </summary>
    public static float BASE_GATEY { get { return Root.I.ServerConfig["BASE_GATEY"].AsFloat; } }
    

    /// <summary>
    /// LOADING_PAYMENT_TIMEOUT
    /// </summary>
    public static float LOADING_PAYMENT_TIMEOUT { get { return Root.I.ServerConfig["LOADING_PAYMENT_TIMEOUT"].AsFloat; } }
    

    /// <summary>
    /// LAST_CLIENT_VERSION
    /// </summary>
    public static int LAST_CLIENT_VERSION { get { return Root.I.ServerConfig["LAST_CLIENT_VERSION"].AsInt; } }

    /// <summary>
    /// UPDATE_LINK_DESKTOP
    /// </summary>
    public static string UPDATE_LINK_DESKTOP { get { return Root.I.ServerConfig["UPDATE_LINK_DESKTOP"].AsString; } }

    /// <summary>
    /// UPDATE_LINK_IOS
    /// </summary>
    public static string UPDATE_LINK_IOS { get { return Root.I.ServerConfig["UPDATE_LINK_IOS"].AsString; } }

    /// <summary>
    /// UPDATE_LINK_ANDROID
    /// </summary>
    public static string UPDATE_LINK_ANDROID { get { return Root.I.ServerConfig["UPDATE_LINK_ANDROID"].AsString; } }
    

    /// <summary>
    /// MAINTENANCE_DATE_END
    /// </summary>
    public static int MAINTENANCE_DATE_END { get { return Root.I.ServerConfig["MAINTENANCE_DATE_END"].AsInt; } }
    

    /// <summary>
    /// PAYMENT_ENABLED_ANDROID
    /// </summary>
    public static bool PAYMENT_ENABLED_ANDROID { get { return Root.I.ServerConfig["PAYMENT_ENABLED_ANDROID"].AsBool; } }

    /// <summary>
    /// PAYMENT_ENABLED_IOS
    /// </summary>
    public static bool PAYMENT_ENABLED_IOS { get { return Root.I.ServerConfig["PAYMENT_ENABLED_IOS"].AsBool; } }

    /// <summary>
    /// PAYMENT_ENABLED_DESKTOP
    /// </summary>
    public static bool PAYMENT_ENABLED_DESKTOP { get { return Root.I.ServerConfig["PAYMENT_ENABLED_DESKTOP"].AsBool; } }
    

    /// <summary>
    /// NUMBER_MAX_GROUP
    /// </summary>
    public static int NUMBER_MAX_GROUP { get { return Root.I.ServerConfig["NUMBER_MAX_GROUP"].AsInt; } }
    

    /// <summary>
    /// PREMIUMFEATURE_ORDER_PRICE_FACTOR
    /// </summary>
    public static double PREMIUMFEATURE_ORDER_PRICE_FACTOR { get { return Root.I.ServerConfig["PREMIUMFEATURE_ORDER_PRICE_FACTOR"].AsDouble; } }

    /// <summary>
    /// INTRO
    /// </summary>
    public static string INTRO { get { return Root.I.ServerConfig["INTRO"].AsString; } }
    
    /// <summary>
    /// Gibt die Instanz der Konfiguration zurück
    /// </summary>
    public static ServerConfig I { get { return Root.I.ServerConfig; } }

    #endregion
    
	#region Receive
	
	/// <summary>
	/// Eingehende Autosync Antwort
	/// </summary>
	/// <param name="data">Daten</param>
    void receive(SimpleJSON.JSONNode data)
    {
        // Covers both a missing entries node and one that is not a JSON object. The whole message
        // is then ignored and Ready keeps its previous value.
        if (data["entries"] == null || data["entries"].AsObject == null)
        {
            return;
        }

        // Entries aktualisieren
        lock(entries)
        {
            // Merge, not replace: keys absent from this message keep the values from earlier
            // messages.
            foreach(string key in data["entries"].AsObject.Keys)
            {
                // Every value is stored as text and parsed only when read through Entry.
                string value = data["entries"][key].Value;
                if (!entries.ContainsKey(key))
                {
                    entries.Add(key, new Entry(value));
                }
                else
                {
                    entries[key] = new Entry(value);
                }
            }
        }

        // Ist bereit, Client Konfiguration wurde geladen
        ready = true;

        // Events ausführen
        lock (readyListeners)
        {
            // Iterates a copy because a listener may call OnReady, which re-enters this lock on
            // the same thread and adds to the list. Such a new callback runs at once inside
            // OnReady, not in this loop.
            foreach (Action listener in readyListeners.ToArray())
            {
                // Listeners run in registration order after all entries are stored and Ready is
                // true, so every key of this message is readable. An exception thrown here skips
                // the remaining listeners.
                listener();
            }
        }
    }
	
	/// <summary>
	/// Führt die spezifizierte Methode aus, sobald die Konfiguration geladen wurde
	/// </summary>
	/// <param name="callback">Callback</param>
    public static void OnReady(Action callback)
    {
        // Event hinzufügen
        lock (readyListeners)
        {
            // Registered even when already loaded, so the callback also runs on every later Config
            // message.
            readyListeners.Add(callback);
        }

        // Bereits geladen?
        if (Root.I.ServerConfig != null && Root.I.ServerConfig.Ready)
        {
            // Runs synchronously on the caller's thread, outside the lock. The null check allows
            // registration before Root has created the configuration.
            callback();
        }
    }
	
	#endregion

    /// <summary>
    /// Entry
    /// </summary>
    public class Entry
    {
        /// <summary>
        /// Der Wert
        /// </summary>
        string value;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="value">Wert</param>
        public Entry(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Gibt den Wert als Integer zurück
        /// </summary>
        public int AsInt
        {
            get
            {
                // Parsed anew on every read and never cached. Text that does not fit the type
                // throws FormatException.
                return int.Parse(this.value);
            }
        }

        /// <summary>
        /// Gibt den Wert als Long zurück
        /// </summary>
        public long AsLong
        {
            get
            {
                // Needed for values beyond int range, e.g. 3000000000.
                return long.Parse(this.value);
            }
        }

        /// <summary>
        /// Gibt den Wert als String zurück
        /// </summary>
        public string AsString
        {
			get
			{
				return this.value;	
			}
        }

        /// <summary>
        /// Gibt den Wert als Float zurück
        /// </summary>
        public float AsFloat
        {
            get
            {
                // The server writes decimals with a dot, whatever the device's culture.
                return float.Parse(this.value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gibt den Wert als double zurück
        /// </summary>
        public double AsDouble
        {
            get
            {
                return double.Parse(this.value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gibt den Wert als Bool zurück
        /// </summary>
        public bool AsBool
        {
            get
            {
                // bool.Parse accepts only True or False, ignoring case and surrounding white
                // space. 1 or 0 throw FormatException.
                return bool.Parse(this.value);
            }
        }
    }
}
