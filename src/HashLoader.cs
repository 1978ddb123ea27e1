using Assets.intern.scripts.backend;
using SimpleJSON;
using System.Collections.Specialized;
using UnityEngine;


/// <summary>
/// Logs in with a hash from the page query string, falling back to a normal startup if none comes
/// within 4 seconds. Without a page to send it (any build but WebGL) it starts at once.
/// </summary>
public class HashLoader : MonoBehaviour
{
    void Start()
    {
        // Only the WebGL build has a page that sends the query string; elsewhere no hash can come.
        if (Application.platform != RuntimePlatform.WebGLPlayer)
        {
            DefaultLoad();
        }
    }

    private bool loaded = false;

    /// <summary>
    /// Field initialisers run when the component is created, so the 4 second timeout counts from
    /// then.
    /// </summary>
    private float start = Time.realtimeSinceStartup;

    private void eval(string str)
    {
        try
        {
            Application.ExternalEval(str);
        }
        catch
        {
            DefaultLoad();
        }
    }

    public void Update()
    {
        if (!loaded && Time.realtimeSinceStartup - start > 4)
        {
            DefaultLoad();
            Destroy(this);
        }
    }

    /// <summary>
    /// The loaded flag makes startup happen once, whichever of the timeout, fallback or hash path
    /// gets there first.
    /// </summary>
    public void DefaultLoad()
    {
        if (loaded)
        {
            return;
        }
        loaded = true;
        Root.I.Backend.Ready(delegate
        {
            Root.I.Game.Startup();
            Destroy(this);
        });
    }

    public void LoadHashFromQuerystring(string parametersString)
    {
        // Three characters or fewer cannot hold a "hash=" pair.
        if (parametersString.Length <= 3)
        {
            DefaultLoad();
            return;
        }
        string hash = string.Empty;
        char[] pairSeparators = new char[]{ '?', '&' };
        string[] parametersStringList = parametersString.Split(pairSeparators, System.StringSplitOptions.RemoveEmptyEntries);
        char[] keyValueSeparator = new char[]{ '=' };
        for (int i = 0; i < parametersStringList.Length; i++)
        {
            string[] parametersKeyValue = parametersStringList[i].Split(keyValueSeparator);
            if (parametersKeyValue[0] == "hash")
            {
                // A pair with no '=' only has a key, so "hash" without a value would throw here;
                // the last "hash" wins.
                hash = parametersKeyValue[1];
            }
        }
        LoadFromHash(hash);
    }

    public void LoadFromHash(string hash)
    {
        Root.I.Backend.Ready(delegate
        {
            // Checked inside Ready because the timeout may already have started a default load.
            if (loaded)
            {
                return;
            }
            loaded = true;
            // Without a usable hash the game starts as on the default path.
            if (hash.Length < 2)
            {
                Root.I.Game.Startup();
            }
            else
            {
                Root.I.Backend.RequestAPI("user", "HashLogin", new NameValueCollection() { { "hash", hash } }, delegate(JSONNode response)
                {
                    Root.I.Backend.Userkey = response["userkey"].Value;
                    Root.I.Game.Startup();
                }, delegate(string code)
                {
                    // A failed hash login still starts the game, just without a user key.
                    Root.I.Game.Startup();
                });
            }
            Destroy(this);
        });
    }
}
