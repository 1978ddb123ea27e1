// Part of the Unity engine stand-in: the life cycle (Awake, Start, Update, coroutines, OnGUI, Destroy) and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// A script method by name (any visibility, base classes too), with at most one parameter.
		internal static MethodInfo Method(Type type, string name, int args = 0)
		{
			string key = type.FullName + ":" + name + ":" + args;
			lock (methods)
			{
				if (methods.TryGetValue(key, out MethodInfo m)) return m;
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo[] found = t.GetMethods(All).Where(x => x.Name == name && x.GetParameters().Length <= 1).ToArray();
					m = found.FirstOrDefault(x => x.GetParameters().Length == args) ?? found.FirstOrDefault();
				}
				methods[key] = m;
				return m;
			}
		}

		internal static bool Call(Component c, string name, params object[] args)
		{
			MethodInfo m = Method(c.GetType(), name, args.Length);
			if (m == null) return false;
			Invoke(c, m, args);
			return true;
		}

		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : args.Length == 0 ? new object[1] : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static void SendMessage(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) return;
			bool found = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed)
					found |= value == null ? Call(c, name) : Call(c, name, value);
			if (!found) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Awaken(Component c)
		{
			c.awoken = true;
			c.OnAwake();
			if (c is MonoBehaviour) Call(c, "Awake");
		}

		/// <summary>
		/// Activation here only awakens components, and deactivation only stops coroutines; no
		/// OnEnable or OnDisable is sent, unlike Unity, which calls them as an object turns active
		/// or inactive.
		/// </summary>
		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (!was && now) Activate(go);
			else if (was && !now) Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (!c.awoken && !c.destroyed && go.activeInHierarchy) Awaken(c);
			foreach (Transform t in go.transform.children.ToArray())
				if (t.go.activeInHierarchy) Activate(t.go);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components)
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
			if (UI.InputField.focused != null && UI.InputField.focused.go == go) UI.InputField.focused = null;
			foreach (Transform t in go.transform.children) Deactivate(t.go);
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		// Fields Unity would serialise: public or [SerializeField] ones of serialisable types in scripts; all but [NonSerialized] in the stand-in.
		static FieldInfo[] Fields(Type type)
		{
			lock (fields)
			{
				if (fields.TryGetValue(type, out FieldInfo[] list)) return list;
				List<FieldInfo> found = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				{
					bool ours = t.Assembly == typeof(Engine).Assembly;
					foreach (FieldInfo f in t.GetFields(All))
						if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.IsLiteral
							&& (ours || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))))
							found.Add(f);
				}
				return fields[type] = found.ToArray();
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
				|| (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t));
		}

		// As Unity's serialiser does for a new component: events, arrays and lists are never null.
		internal static void InitFields(Component c)
		{
			foreach (FieldInfo f in Fields(c.GetType()))
			{
				Type t = f.FieldType;
				if (f.GetValue(c) != null) continue;
				if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if ((t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract))
					f.SetValue(c, Activator.CreateInstance(t));
			}
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject src = original as GameObject ?? ((Component)original).go;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(src, null, map);
			root.name = src.name + "(Clone)";
			root.transform.lp = position ?? src.transform.position;
			root.transform.lr = rotation ?? src.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					foreach (FieldInfo f in Fields(pair.Key.GetType()))
						f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
			if (root.activeInHierarchy) Activate(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			Transform st = src.transform;
			GameObject go = new GameObject(src.name, st is RectTransform) { activeFlag = src.activeFlag, layer = src.layer, tag = src.tag };
			Transform t = go.transform;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			if (st is RectTransform sr) ((RectTransform)t).size = sr.size;
			t.parentT = parent;
			if (parent != null) parent.children.Add(t);
			map[src] = go;
			map[st] = t;
			foreach (Component c in src.components.Skip(1))
			{
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.children) CloneTree(child.go, t, map);
			return go;
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
			if (value is UnityEventBase e) return e.Copy(d => d.Target is Object target && map.TryGetValue(target, out Object copy) ? Delegate.CreateDelegate(d.GetType(), copy, d.Method) : d);
			if (value is Array a)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
				return n;
			}
			if (value is IList l && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in l) n.Add(Remap(item, map));
				return n;
			}
			return value;
		}

		internal static void ScheduleDestroy(Object o, float delay)
		{
			if ((object)o != null) pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
		}

		/// <summary>
		/// No OnDestroy message is sent to the destroyed scripts, unlike Unity, which calls
		/// OnDestroy on each destroyed MonoBehaviour.
		/// </summary>
		internal static void DestroyNow(Object o)
		{
			if ((object)o == null || o.destroyed) return;
			if (o is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.go);
				Deactivate(go);
				foreach (Component c in go.components) c.destroyed = true;
				Transform t = go.transform;
				if (t.parentT != null) t.parentT.children.Remove(t);
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (o is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				c.go.components.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		internal static void DestroyAll()
		{
			foreach (GameObject go in objects.ToArray()) DestroyNow(go);
			pendingDestroy.Clear();
		}

		// Runs the coroutine up to its next yield and notes what it waits for.
		internal static void Step(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				c.done = true;
				c.owner.coroutines.Remove(c);
				return;
			}
			object y = c.routine.Current;
			c.resumeFrame = Time.frameCount + 1;
			// Only WaitForSeconds and Coroutine yields are told apart here; any other yielded
			// value waits one frame, whereas Unity gives WaitForEndOfFrame, WaitForFixedUpdate and
			// custom yield instructions their own timing.
			c.resumeTime = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
			c.waitFor = y as Coroutine;
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour mb) yield return mb;
		}

		static bool Live(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.awoken && mb.enabledFlag && mb.go.activeInHierarchy;
		}

		internal static void RunFrame(List<KeyValuePair<Collider, string>> mouseEvents)
		{
			foreach (MonoBehaviour mb in Behaviours().ToArray())
				if (!mb.started && Live(mb))
				{
					mb.started = true;
					Call(mb, "Start");
				}
			foreach (MonoBehaviour mb in Behaviours().ToArray())
				if (mb.started && Live(mb)) Call(mb, "Update");
			foreach (MonoBehaviour mb in Behaviours().ToArray())
				foreach (Coroutine c in mb.coroutines.ToArray())
					if (!c.done && !mb.destroyed && mb.go.activeInHierarchy && Time.frameCount >= c.resumeFrame
						&& Time.time >= c.resumeTime && (c.waitFor == null || c.waitFor.done))
						Step(c);
			// OnGUI runs once per frame here, whereas Unity calls it several times per frame, once
			// per GUI event such as layout and repaint.
			foreach (MonoBehaviour mb in Behaviours().ToArray())
				if (mb.started && Live(mb)) Call(mb, "OnGUI");
			// Mouse messages are delivered after Update and OnGUI here, whereas Unity sends
			// OnMouse events before Update in the frame.
			foreach (KeyValuePair<Collider, string> e in mouseEvents)
				if (!e.Key.destroyed && e.Key.go.activeInHierarchy)
					foreach (Component c in e.Key.go.components.ToArray())
						if (c is MonoBehaviour mb && Live(mb)) Call(mb, e.Value);
			foreach (KeyValuePair<Object, float> d in pendingDestroy.ToArray())
				if (d.Value <= Time.time)
				{
					pendingDestroy.Remove(d);
					DestroyNow(d.Key);
				}
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour mb in Behaviours().ToArray()) Call(mb, "OnApplicationQuit");
		}
	}
}
