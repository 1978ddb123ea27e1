// Part of the Unity engine stand-in: UnityEvent and UnityAction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners added on a prefab are carried to its instances, retargeted to the cloned objects.
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> calls = new List<Delegate>();

		/// <summary>
		/// Every listener travels to the clone here, whereas Unity's Instantiate copies only
		/// persistent listeners set in the Inspector, not those added with AddListener.
		/// </summary>
		internal UnityEventBase Copy(Func<Delegate, Delegate> retarget)
		{
			UnityEventBase e = (UnityEventBase)MemberwiseClone();
			e.calls = calls.Select(retarget).ToList();
			return e;
		}

		public void RemoveAllListeners() { calls.Clear(); }
		protected void Add(Delegate d) { calls.Add(d); }
		protected void Remove(Delegate d) { calls.Remove(d); }
		protected IEnumerable<T> Calls<T>() where T : Delegate { return calls.ToArray().Cast<T>(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction a in Calls<UnityAction>()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls<UnityAction<T0>>()) a(arg0); }
	}
}
