/*
 * Owns the per-map managers and rebuilds them on each map load. Load first routes to the
 * Maintenance or Update view when the server config requires it. Otherwise it clears the previous
 * map's containers and "temporary" backend handlers, creates a fresh set of managers, sends the
 * map and language filters, and asks the backend to enter the game, showing Home when it replies.
 * The manager properties stay null until a Load gets past its checks.
 */
using UnityEngine;
using System.Collections.Specialized;
using SimpleJSON;

class GameManager
{
    UserManager usermanager;
    BaseManager basemanager;
    FleetManager fleetmanager;
    QuestManager questmanager;
    MapObjectManager mapobjectmanager;
    ResourceManager resourcemanager;
    ChatManager chatmanager;
    SelelctionManager selelctionmanager;
    ProductionManager productionmanager;
    BattleManager battlemanager;
    FogOfWarManager fogofwarmanager;
    Audio audio;
    /// <summary>
    /// Kept so GameView.Reload can load the same map again.
    /// </summary>
    long mapid;

    //##############################
    // Properties        
    //##############################

    public UserManager UserManager
    {
        get { return usermanager; }
    }

    public BaseManager BaseManager
    {
        get { return basemanager; }
    }

    public ProductionManager ProductionManager
    {
        get { return productionmanager; }
    }

    public SelelctionManager SelelctionManager
    {
        get { return selelctionmanager; }
    }

    public FleetManager FleetManager
    {
        get { return fleetmanager; }
    }

    public QuestManager QuestManager
    {
        get { return questmanager; }
    }

    public MapObjectManager MapObjectManager
    {
        get { return mapobjectmanager; }
    }

    public ResourceManager ResourceManager
    {
        get { return resourcemanager; }
    }

    public ChatManager ChatManager
    {
        get { return chatmanager; }
    }

    public BattleManager BattleManager
    {
        get { return battlemanager; }
    }

    public Audio Audio
    {
        get { return audio; }
    }

    public FogOfWarManager FogOfWarManager
    {
        get { return fogofwarmanager; }
    }

    public long MapId
    {
        get { return mapid; }
    }

    //##############################
    // Methods        
    //##############################

    public void Load(long mapid)
    {
        // While the server time is still before the end of maintenance, the game is not entered.
        if (Root.I.Backend.ServerTime < ServerConfig.MAINTENANCE_DATE_END)
        {
            Root.I.View.Switch("Maintenance");
            return;
        }
        // The client is compared as version 1, so any higher last client version sends the player
        // to the Update view.
        if (1 < ServerConfig.LAST_CLIENT_VERSION)
        {
            Root.I.View.Switch("Update");
            return;
        }
        Root.I.View.Switch("Game");
        Root.I.View.Show("Loading");

        // This runs before the new managers are built, because the FleetManager constructor
        // registers a "temporary" handler, and that is the type clear passes to OffType.
        clear();

        this.mapid = mapid;

        this.audio = new Audio();
        usermanager = new UserManager();
        basemanager = new BaseManager();
        questmanager = new QuestManager();
        fleetmanager = new FleetManager();
        mapobjectmanager = new MapObjectManager();
        resourcemanager = new ResourceManager();
        chatmanager = new ChatManager();
        selelctionmanager = new SelelctionManager();
        productionmanager = new ProductionManager();
        battlemanager = new BattleManager();
        fogofwarmanager = new FogOfWarManager();

        SendFilter(mapid);

        // The response content is not read; the reply only switches to the Game view and shows
        // Home.
        Root.I.Backend.Pull("game", "Enter", null, response =>
        {
            Root.I.View.Switch("Game");
            Root.I.View.Show("Home");
        }, "userkey", null);
    }

    private void clear()
    {
        // Each manager is null before the first load, so these checks skip it; only their
        // containers are cleared, and the objects are replaced below.
        if (basemanager != null) basemanager.Clear();
        if (fleetmanager != null) fleetmanager.Clear();
        if (mapobjectmanager != null) mapobjectmanager.Clear();
        if (battlemanager != null) battlemanager.Clear();

        Root.I.Backend.OffType("temporary");
    }

    public void SendFilter(long mapid)
    {
        Root.I.Backend.SendFilters(new NameValueCollection()
        {
            { "mapid", mapid.ToString() },
            { "language", Root.I.LanguageManager.Language }
        });
    }

    /// <summary>
    /// HashLoader calls this once the backend is ready; no success callback is given.
    /// </summary>
    public void Startup()
    {
        Root.I.Backend.Pull("game", "Startup", new NameValueCollection() { { "language", Root.I.LanguageManager.Language } }, null, "userkey", null);
    }
};
