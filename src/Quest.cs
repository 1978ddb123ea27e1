/*
 * Builds a quest from JSON with one module per entry in "modules". It subscribes to "QuestMessage"
 * for this quest's id and passes each message's "data" to every module whose name matches the
 * "module" field. Modules are connected after the subscription and started at once when "startup"
 * is true. End and Disconnect forward to every module.
 */
using System.Collections.Generic;

class Quest
{
    long id;
    string name;

    private QuestModule[] modules = new QuestModule[0];

    public Quest(SimpleJSON.JSONNode data)
    {
        this.id = data["id"].AsLong;
        this.name = data["name"].Value;

        var moduleList = new List<QuestModule>();
        foreach(SimpleJSON.JSONNode child in data["modules"].Childs)
        {
            moduleList.Add(new QuestModule(child, this));
        }

        // Each module gets this quest in its constructor, and the array is filled before any
        // module is connected or started.
        modules = moduleList.ToArray();

        Root.I.Backend.OnId("QuestMessage", this.receive, this.id, "temporary");

        foreach(QuestModule mod in moduleList)
        {
            mod.Connect();
        }

        if(data["startup"] != null && data["startup"].AsBool)
        {
            this.start();
        }
    }

    public string Name { get { return this.name; } }
    public long Id { get { return this.id; } }

    private void start()
    {
        foreach(QuestModule module in modules)
        {
            module.Start();
        }
    }

    public void End()
    {
        foreach (QuestModule module in modules)
        {
            module.End();
        }
    }

    public void Disconnect()
    {
        foreach (QuestModule module in this.modules)
        {
            module.Disconnect();
        }
    }

    private void receive(SimpleJSON.JSONNode data)
    {
        string moduleName = data["module"].Value;
        SimpleJSON.JSONNode moduleData = data["data"];

        foreach (QuestModule mod in this.modules)
        {
            // Several modules with the same name all receive the same data.
            if(mod.Name == moduleName)
            {
                mod.Receive(moduleData);
            }
        }
    }
}
