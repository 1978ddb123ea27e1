/*
 * Lazily created singleton that hands out the game's shared managers, each built on first access.
 * The first read of Backend also installs the global error alert and creates the server config and
 * dictionary, so ServerConfig stays null until Backend has been read.
 */
using UnityEngine;
using Assets.intern.scripts.backend;

class Root
{
	private Backend backend;
	private ViewManager view;
	private GameManager game;
	private Payment payment;
	private ServerConfig config;
	private ServerDictionary dictionary;
	private LanguageManager lang;

	private static Root instance;

	public Root ()
	{
	}
	
	public static Root I
	{
		get{
			if(instance == null)
				instance = new Root();
			return instance;
		}
	}

	public Backend Backend
	{
		get{
			if(backend == null)
			{
				backend = new Backend();
				backend.GlobalErrorHandler = code => 
				{
					// Error codes are shown as dictionary text under "ErrorCode." plus the code
					// once the dictionary is ready; otherwise the raw code is shown.
					if(dictionary != null && dictionary.Ready)
						Alert.Show(dictionary["ErrorCode."+code], "Ok");
					else Alert.Show(code, "Ok");
				};
				config = new ServerConfig();
				dictionary = new ServerDictionary();
			}
			return backend;
		}
	}
	
	public ViewManager View
	{
		get{
			if(view == null)
				view = new ViewManager();
			return view;
		}
	}
	
	public GameManager Game
	{
		get{
			if(game == null)
				game = new GameManager();
			return game;
		}
	}

	public Payment Payment
	{
		get{
			if(payment == null)
				payment = new Payment();
			return payment;
		}
	}

	public ServerConfig ServerConfig
	{
		get{return config;}
	}
	
	public ServerDictionary Dictionary
	{
		// This returns null until the dictionary reports ready, so callers must check for null
		// before indexing it.
		get{if(dictionary == null || !dictionary.Ready)return null;return dictionary;}
	}

	public LanguageManager LanguageManager
	{
		get{
			if(lang == null)
				lang = new LanguageManager();
			return lang;
		}
	}

	public long UserId
	{
		// This returns -1 while no user data is loaded.
		get{return Game != null && Game.UserManager != null && Game.UserManager.UserData != null ? Game.UserManager.UserData.id : -1;}
	}
}
