// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent listener lists.
namespace UnityEngine.Events
{
    using System;
    using System.Collections.Generic;

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A list of runtime listeners; Invoke calls a snapshot, in the order they were added.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> calls;

        private List<Delegate> Calls => calls ??= new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null) Calls.Add(call);
        }

        protected Delegate[] Snapshot() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot()) call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot()) call(arg0);
        }
    }
}
