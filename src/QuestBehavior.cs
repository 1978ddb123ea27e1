/*
 * Scene component that a quest module drives by name. It registers with the quest manager in
 * Awake, is bound to a quest and activated by Connect, and is unbound and deactivated by
 * Disconnect or End. Each of these calls raises a matching UnityEvent set in the inspector. While
 * bound, send posts messages for the quest to the backend, and subclasses override Receive to
 * handle server data.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Specialized;
using SimpleJSON;

class QuestBehavior : MonoBehaviour
{
    [SerializeField]
    protected string name = string.Empty;

    private Quest quest;
    private string key;
    private string value;

    [SerializeField]
    private UnityEvent onAwake = new UnityEvent();

    [SerializeField]
    private UnityEvent onStart = new UnityEvent();

    [SerializeField]
    private UnityEvent onEnd = new UnityEvent();

    [SerializeField]
    private UnityEvent onUpdate = new UnityEvent();

    [SerializeField]
    private UnityEvent onConnect = new UnityEvent();

    [SerializeField]
    private UnityEvent onDisconnect = new UnityEvent();

    public string Name
    {
        get { return name; }
    }

    public UnityEvent OnAwake
    {
        get { return onAwake; }
    }

    public UnityEvent OnStart
    {
        get { return onStart; }
    }

    public UnityEvent OnEnd
    {
        get { return onEnd; }
    }

    public UnityEvent OnUpdate
    {
        get { return onUpdate; }
    }

    public UnityEvent OnConnect
    {
        get { return onConnect; }
    }

    public UnityEvent OnDisconnect
    {
        get { return onDisconnect; }
    }

    void Awake()
    {
        // A name under two characters falls back to the runtime type name, and quest modules look
        // behaviours up by this name.
        if (name.Length < 2)
        {
            name = GetType().Name;
        }

        Root.I.Game.QuestManager.RegisterQuestBehavior(this);
    }

    public void Start()
    {
        if (onStart != null)
        {
            onStart.Invoke();
        }
    }

    public void End()
    {
        if (onEnd != null)
        {
            onEnd.Invoke();
        }

        // End always ends with Disconnect, so the behaviour is unbound and its object deactivated.
        Disconnect();
    }

    public void UpdateQuest()
    {
        if (onUpdate != null)
        {
            onUpdate.Invoke();
        }
    }

    public void Connect(Quest quest, string key, string value)
    {
        this.quest = quest;
        this.key = key;
        this.value = value;

        if (onConnect != null)
        {
            onConnect.Invoke();
        }

        gameObject.SetActive(true);
    }

    public void Disconnect()
    {
        quest = null;

        if (onDisconnect != null)
        {
            onDisconnect.Invoke();
        }

        gameObject.SetActive(false);
    }

    void Update()
    {
        // Clears the binding once the manager no longer holds the quest. Update only runs while
        // the object is active, which Connect and Disconnect switch.
        if (Connected && !Root.I.Game.QuestManager.QuestExists(quest))
        {
            Disconnect();
        }
    }

    public virtual void Receive(JSONNode data)
    {
    }

    protected void send(NameValueCollection data = null)
    {
        // Without a bound quest nothing is sent. The questid and behavior keys overwrite any the
        // caller set, in the caller's own collection.
        if (!Connected)
        {
            return;
        }

        if (data == null)
        {
            data = new NameValueCollection();
        }

        data["questid"] = quest.Id.ToString();
        data["behavior"] = name;

        Root.I.Backend.Pull("quest", "Message", data, null, "userkey");
    }

    public UserData User
    {
        get { return Root.I.Game.UserManager.UserData; }
    }

    public MapUserData MapUserData
    {
        get { return Root.I.Game.UserManager.MapUserData; }
    }

    public Quest Quest
    {
        get { return quest; }
    }

    public bool Connected
    {
        get { return quest != null; }
    }
}
