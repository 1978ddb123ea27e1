// The start program: the host's part (what the Unity scene and Resources would hold)
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The typed commands that stand in for the player's mouse and keys, and what a screen would show.
/// </summary>
public static class Commands
{
	public const string Usage = @"commands (one a line; a path is GameObject names from the root joined by '/'):
  type <path> <text>           put text into the InputField at <path>
  click <path>                 press the Button at <path> (invokes its onClick)
  tap <x> <z> [right]          click the map at world point (x, z)
  key <name>                   press a virtual button for one frame (JumpToBase, JumpToMainBase, JumpToFleet, JumpToFleetBattle)
  axis <name> <value>          hold an axis at value until it is set again, as an arrow key is held (axis Horizontal 1 pans the camera)
  send <path> <method> [arg]   SendMessage, as the web page does (send HashLoader LoadHashFromQuerystring ?hash=abc)
  wait <seconds>               let the frames run
  show                         print the active views with their texts, fields and buttons, open alerts, and the map
  help                         print this text
  quit                         quit (end of input quits too)
";

	public static bool Quit;

	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	/// <summary>Runs one command line and returns what it printed.</summary>
	public static string Run(string line)
	{
		var o = new StringBuilder();
		var words = line.Trim().Split(' ', 2);
		var rest = words.Length > 1 ? words[1] : string.Empty;
		try
		{
			switch (words[0])
			{
				case "":
					break;
				case "type":
					var tp = rest.Split(' ', 2);
					Get<InputField>(tp[0]).text = tp.Length > 1 ? tp[1] : string.Empty;
					break;
				case "click":
					Get<Button>(rest).onClick.Invoke();
					break;
				case "tap":
					var xz = rest.Split(' ');
					Host.Tap(Host.WorldToScreen(new Vector3(float.Parse(xz[0], Inv), 0, float.Parse(xz[1], Inv))), xz.Length > 2 && xz[2] == "right" ? 1 : 0);
					break;
				case "key":
					Host.PressButton(rest);
					break;
				case "axis":
					var ax = rest.Split(' ');
					Host.SetAxis(ax[0], float.Parse(ax[1], Inv));
					break;
				case "send":
					var sp = rest.Split(' ', 3);
					var target = Find(sp[0]) ?? throw new ArgumentException("no object at " + sp[0]);
					if (sp.Length > 2) target.SendMessage(sp[1], sp[2]);
					else target.SendMessage(sp[1]);
					break;
				case "wait":
					Host.Run(float.Parse(rest, Inv));
					break;
				case "show":
					Show(o);
					break;
				case "help":
					o.Append(Usage);
					break;
				case "quit":
					Host.Quit();
					Quit = true;
					break;
				default:
					o.AppendLine("unknown command: " + words[0] + " (type help)");
					break;
			}
		}
		catch (Exception e)
		{
			o.AppendLine("error: " + e.Message);
		}
		return o.ToString();
	}

	/// <summary>
	/// The object at a path of names from the root; "name[k]" is the k-th (from 0) of siblings with
	/// the same name, as show prints them.
	/// </summary>
	public static GameObject Find(string path)
	{
		var names = path.Split('/');
		var go = Scene.Roots.FirstOrDefault(r => r != null && r.name == names[0]) ?? GameObject.Find(names[0]);
		for (int i = 1; go != null && i < names.Length; i++)
		{
			var name = names[i];
			int k = 0, open = name.LastIndexOf('[');
			if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out k))
				name = name.Substring(0, open);
			go = go.transform.Cast<Transform>().Where(t => t.name == name).Skip(k).Select(t => t.gameObject).FirstOrDefault();
		}
		return go;
	}

	static T Get<T>(string path) where T : Component
	{
		var go = Find(path);
		var c = go != null ? go.GetComponent<T>() : null;
		if (c == null) throw new ArgumentException("no " + typeof(T).Name + " at " + path);
		// As on a screen, only what is shown takes input.
		if (!go.activeInHierarchy) throw new ArgumentException(path + " is not shown");
		return c;
	}

	static string Path(Transform t)
	{
		if (t.parent == null) return t.name;
		int k = t.parent.Cast<Transform>().TakeWhile(s => s != t).Count(s => s.name == t.name);
		return Path(t.parent) + "/" + t.name + (k > 0 ? "[" + k + "]" : string.Empty);
	}

	static string Pos(Transform t)
	{
		return "(" + t.position.x.ToString("0.#", Inv) + ", " + t.position.z.ToString("0.#", Inv) + ")";
	}

	static string Hidden(Transform t)
	{
		var model = t.Find("Model");
		var r = model != null ? model.GetComponent<Renderer>() : null;
		return r != null && !r.enabled ? " hidden" : string.Empty;
	}

	static void Show(StringBuilder o)
	{
		foreach (var view in Root.I.View.Views ?? new View[0])
		{
			if (view == null || !view.gameObject.activeInHierarchy) continue;
			o.AppendLine("view " + view.name);
			Texts(view.transform, o);
		}
		var gui = GameObject.Find("GlobalGUI");
		if (gui != null)
			foreach (Transform t in gui.transform)
			{
				var a = t.GetComponent<Alert>();
				if (a != null && t.gameObject.activeSelf)
					o.AppendLine("alert " + Path(t) + ": " + a.text.text + " [" + a.btnText.text + "]");
			}
		if (Camera.main != null) o.AppendLine("camera " + Pos(Camera.main.transform));
		var listener = UnityEngine.Object.FindObjectOfType<AudioListener>();
		var source = listener != null ? listener.GetComponent<AudioSource>() : null;
		if (source != null && source.lastPlayed != null) o.AppendLine("sound " + source.lastPlayed.name);

		var game = Root.I.Game;
		if (game.BaseManager != null)
			foreach (var b in game.BaseManager.Bases.Where(b => b != null))
			{
				var label = b.UserLabels.Length > 0 && b.UserLabels[0].Text.Length > 0 ? b.UserLabels[0].Text[0].text : string.Empty;
				o.AppendLine("base " + b.Id + " " + Pos(b.transform) + " user " + b.UserId + " " + label + " fraction " + b.FractionId + " " + b.BaseType.ToString().ToLower() + Hidden(b.transform));
				foreach (var bu in b.Buildings.Where(bu => bu.gameObject.activeSelf))
				{
					var level = bu.LevelContainer != null ? bu.LevelContainer.GetComponentInChildren<Tag>() : null;
					o.AppendLine("  building " + bu.Name + " id " + bu.Id + " step " + bu.Step + (level != null ? " level " + level.Value : string.Empty));
					foreach (var w in bu.Weapons.Where(w => w.gameObject.activeSelf && w.BattleItem != null))
						o.AppendLine("    weapon " + w.Location + " id " + w.Id + " health " + w.BattleItem.Health.ToString("0", Inv));
				}
				foreach (Transform t in b.TaskContainer)
				{
					var tag = t.GetComponent<Tag>();
					if (tag != null)
						o.AppendLine("  task " + t.name.Replace("BuildTask_", string.Empty).Replace("(Clone)", string.Empty) + " " + tag.Value);
				}
			}
		if (game.FleetManager != null)
			foreach (var f in game.FleetManager.Fleets.Where(f => f != null))
			{
				var selected = f.transform.Cast<Transform>().Any(t => t.name.StartsWith("selection"));
				o.AppendLine("fleet " + f.Id + " " + Pos(f.transform) + " user " + f.UserId + " " + f.Username + " fraction " + f.FractionId
					+ (selected ? " selected" : string.Empty) + (f.PathFollower.IsPlaying || f.UnitInMove ? " moving" : string.Empty)
					+ (f.InBattle ? " battle" : string.Empty) + Hidden(f.transform));
				foreach (var u in f.Units.Where(u => u != null))
					o.AppendLine("  unit " + u.Id + " " + Pos(u.transform) + " health " + (u.BattleItem != null ? u.BattleItem.Health.ToString("0", Inv) : "-") + (u.IsMoving ? " moving" : string.Empty));
			}
		if (game.MapObjectManager != null)
			foreach (var m in game.MapObjectManager.MapObejcts.Where(m => m != null))
				o.AppendLine("mapobject " + m.Id + " " + m.Name + " " + Pos(m.transform));
	}

	/// <summary>Active Texts, InputFields and Buttons (with their label) under t, in hierarchy order.</summary>
	static void Texts(Transform t, StringBuilder o)
	{
		foreach (Transform c in t)
		{
			// A button's label is shown on the button's line.
			if (!c.gameObject.activeSelf || c.name == "Text" && t.GetComponent<Button>() != null) continue;
			var path = Path(c);
			var field = c.GetComponent<InputField>();
			var button = c.GetComponent<Button>();
			var text = c.GetComponent<Text>();
			if (button != null)
			{
				var l = c.Find("Text");
				o.AppendLine(path + " [button]" + Label(l != null ? l.GetComponent<Text>() : null));
			}
			else if (field != null) o.AppendLine(path + " [input]: " + field.text);
			else if (text != null) o.AppendLine(path + Label(text));
			Texts(c, o);
		}
	}

	static string Label(Text text)
	{
		return text == null ? string.Empty : ": " + text.text + (text.color == Color.red ? " (red)" : string.Empty);
	}
}
