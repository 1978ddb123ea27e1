using UnityEngine;

/// <summary>
/// Nachrichten von einer Website holen
/// </summary>
public class MessageListener {
	/// <summary>
	/// Erstellt einen Nachrichten Listener
	/// </summary>
	/// <returns>Die ID des Listeners</returns>
	/// <param name="callback">Callback</param>
	public static string Create(System.Action<string[]> callback)
	{
		// Event Target erstellen 
		string id = System.Guid.NewGuid().ToString().Replace("-", string.Empty);
		GameObject obj = new GameObject();
		MessageListenerObject listener =  obj.AddComponent<MessageListenerObject>();
		// The listener id is a 32-character hex Guid without dashes, used as the GameObject name.
		// The browser reaches this object by that name through SendMessage.
		obj.name = id;
		listener.Callback = callback;
		
		// The JavaScript helper is defined once per process, and every later listener reuses it.
		if (!enviromentLoaded)
		{
			enviromentLoaded = true;
			
		    // Webplayer und andere Umgebungen: Nachrichten per JavaScript abholen
		    Application.ExternalEval (@"
                function InvokeUnityMessage(name, data)
                {
                    var datastr = '';
                    
                    if (
                            data != null
                        &&  data.length > 0
                    )
                    { 
                        for(var i in data)
                        {
                            if (datastr.length > 0)
                            {
                                datastr += ',';
                            }
                            
                            var value = data[i];
                            if (typeof value != 'string')
                            {
                                value = JSON.stringify(value);
                            }

                            datastr += value.replace(/,/g, '!#&c!');
                        }
                    }

                    SendMessage(name, 'Invoke', datastr);
                }
            ");
		}
		
		return id;
	}

    /// <summary>
    /// Erstellt einen Nachrichten Listener
    /// </summary>
    /// <returns>Die ID des Listeners</returns>
    /// <param name="callback">Callback</param>
    public static string Create(System.Action callback)
    {
        // Wrapper
        return Create(delegate(string[] data)
        {
            // Arguments are ignored, and the callback runs on every message.
            callback();
        });
    }
	
	/// <summary>
	/// Erstellt einen Nachrichten Listener
	/// </summary>
	/// <returns>Die ID des Listeners</returns>
	/// <param name="callback">Callback</param>
	public static string Create(System.Action<string> callback)
	{
		// Wrapper
		return Create(delegate(string[] data)
		{
			if (data.Length > 0)
			{
				// Only the first argument is passed on, and further ones are dropped.
				callback(data[0]);
			}
			else
			{
				callback(string.Empty);
			}
		});
	}
	
	/// <summary>
	/// Enviroment gerade geladen?
	/// </summary>
	static bool enviromentLoaded = false;
}

/// <summary>
/// MessageListener Objekt
/// </summary>
class MessageListenerObject : MonoBehaviour
{
	/// <summary>
	/// Callback aufrufen
	/// </summary>
	/// <param name="data">Daten</param>
	public void Invoke(string data)
	{
		// Without a callback the message is dropped.
		if (this.Callback != null)
		{
			// Reverses the browser side, which turns non-string values into JSON and replaces
			// commas inside values with the token !#&c! before joining with commas. For example,
			// a,b and 3 arrive as a!#&c!b,3 and come back as a,b and 3. A value containing the
			// token itself returns with commas instead.
			string[] splitted = data.Split(',');
			for(int i = 0; i < splitted.Length; i++)
				splitted[i] = splitted[i].Replace("!#&c!", ",");

			this.Callback(splitted);
		}
	}
	
	/// <summary>
	/// Callback
	/// </summary>
	public System.Action<string[]> Callback;
}
