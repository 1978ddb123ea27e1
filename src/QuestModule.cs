/*
 * Links one part of a quest to the scene behaviour with the same name, passing start, end and
 * server data through along with the module's optional key and value. Before forwarding,
 * GetBehavior binds the behaviour to this module's quest, taking it over from another quest if
 * needed.
 */
using SimpleJSON;

class QuestModule
{
    private string name;
    private string key;
    private string value;
    private Quest quest;

    public QuestModule(JSONNode data, Quest quest)
    {
        name = data["name"].Value;

        // key and value stay null when the message omits them.
        if (data["key"] != null)
        {
            key = data["key"].Value;
        }

        if (data["value"] != null)
        {
            value = data["value"].Value;
        }

        this.quest = quest;
    }

    public string Name
    {
        get { return name; }
    }

    public void Start()
    {
        QuestBehavior behavior = GetBehavior();

        if (behavior != null)
        {
            behavior.Start();
        }
    }

    public void End()
    {
        QuestBehavior behavior = GetBehavior();

        if (behavior != null)
        {
            behavior.End();
            behavior.Disconnect();
        }
    }

    public void Connect()
    {
        QuestBehavior behavior = Root.I.Game.QuestManager.GetQuestBehavior(name);

        // A behaviour already bound to this quest is skipped, so its onConnect does not fire
        // twice.
        if (behavior != null && behavior.Quest != quest)
        {
            behavior.Connect(quest, key, value);
        }
    }

    public void Disconnect()
    {
        QuestBehavior behavior = Root.I.Game.QuestManager.GetQuestBehavior(name);

        // Only a behaviour still bound to this quest is released, and another quest's binding is
        // left alone.
        if (behavior != null && behavior.Quest == quest)
        {
            behavior.Disconnect();
        }
    }

    public void Receive(JSONNode data)
    {
        QuestBehavior behavior = GetBehavior();

        if (behavior != null)
        {
            behavior.Receive(data);
        }
    }

    private QuestBehavior GetBehavior()
    {
        QuestBehavior behavior = Root.I.Game.QuestManager.GetQuestBehavior(name);

        if (behavior == null)
        {
            return null;
        }
        else if (behavior.Connected)
        {
            if (behavior.Quest != quest)
            {
                behavior.Disconnect();
                behavior.Connect(quest, key, value);
            }
        }
        else
        {
            behavior.Connect(quest, key, value);
        }

        return behavior;
    }
}
