/*
 * Keeps the known quests and the registered quest behaviours, fed by backend messages subscribed
 * to in the constructor. A quest message adds a quest unless its id is known, and CompleteQuest
 * ends and removes one. UserQuestsIds carries the full id list: unknown ids are requested from the
 * server, and quests missing from the list are disconnected and removed. Quest modules find their
 * behaviours here by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

class QuestManager
{
    private List<Quest> quests = new List<Quest>();
    private List<QuestBehavior> behaviors = new List<QuestBehavior>();

    public QuestManager()
    {
        Root.I.Backend.On("quest", receiveQuest, "temporary");
        Root.I.Backend.On("CompleteQuest", receiveQuestComplete, "temporary");
        Root.I.Backend.On("UserQuestsIds", receiveUserQuestsIds, "temporary");

        // Scene behaviours register once, in Awake: a manager made by a later map load takes over
        // those still in the scene.
        if (Root.I.Game.QuestManager != null)
        {
            // Destroyed behaviours compare equal to null through Unity's operator, so this filter
            // leaves them out.
            behaviors.AddRange(Root.I.Game.QuestManager.behaviors.Where(a => a != null));
        }
    }

    private void receiveQuest(SimpleJSON.JSONNode data)
    {
        long id = data["id"].AsLong;

        lock (quests)
        {
            // A repeated push for a known id is ignored, so the stored quest is not replaced.
            if (quests.Any(a => a.Id == id))
            {
                return;
            }

            quests.Add(new Quest(data));
        }
    }

    private void receiveUserQuestsIds(SimpleJSON.JSONNode data)
    {
        lock (quests)
        {
            // Starts from every known id and strikes off each one the server still lists, so
            // whatever remains afterwards is stale.
            var allQuestids = quests.Select(a => a.Id).ToList();

            foreach (var item in data.Childs)
            {
                long questid = item.AsLong;

                // Entferne diesen Quest aus der Liste
                if (allQuestids.Contains(questid))
                {
                    allQuestids.Remove(questid);
                }

                // Lade die Quest vom Server nach, wenn sie nicht bekannt ist
                if (!QuestExists(questid))
                {
                    // QuestExists takes the same lock again, which a Monitor allows on the same
                    // thread. No callback is passed for this request.
                    Root.I.Backend.Pull("quest", "PushQuest", new System.Collections.Specialized.NameValueCollection() { { "id", questid.ToString() } }, null, "userkey");
                }
            }

            // Entferne Quests, die nicht mehr in der Liste enthalten sind
            foreach (var questid in allQuestids)
            {
                var quest = quests.FirstOrDefault(a => a.Id == questid);

                // Sicherstellen, dass der Quest existiert
                if (quest == null)
                {
                    continue;
                }

                // Loeschen des Quests
                quest.Disconnect();
                quests.RemoveAll(a => a.Id == questid);
            }
        }
    }

    private void receiveQuestComplete(SimpleJSON.JSONNode data)
    {
        long id = data["id"].AsLong;

        lock (quests)
        {
            Quest quest = quests.FirstOrDefault(a => a.Id == id);

            // A completion for an unknown id is ignored.
            if (quest == null)
            {
                return;
            }
            
            quest.End();
            quests.RemoveAll(a => a.Id == id);
        }
    }

    public void RegisterQuestBehavior(QuestBehavior behavior)
    {
        lock (behaviors)
        {
            // Registering the same behaviour twice leaves a single entry.
            if (behaviors.Contains(behavior))
            {
                return;
            }

            behaviors.Add(behavior);
        }
    }

    public void UnregisterQuestBehavior(QuestBehavior behavior)
    {
        lock (behaviors)
        {
            if (!behaviors.Contains(behavior))
            {
                return;
            }

            behaviors.Remove(behavior);
        }
    }

    public bool QuestExists(Quest quest)
    {
        lock (quests)
        {
            return quests.Contains(quest);
        }
    }

    public bool QuestExists(long questid)
    {
        lock (quests)
        {
            return quests.Any(a => a.Id == questid);
        }
    }

    public QuestBehavior GetQuestBehavior(string name)
    {
        lock (behaviors)
        {
            // The first behaviour with that name wins; null when none matches.
            return behaviors.FirstOrDefault(a => a.Name == name);
        }
    }
}
