// Stand-in for Unity's events (UnityEngine.Events): UnityEvent and UnityEvent<T> with run-time and persistent listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    public abstract class UnityEventBase
    {
        // Persistent listeners are the ones a scene wires in the inspector; the others are added at run time.
        internal List<Delegate> _persistent = new List<Delegate>();
        internal List<UnityEventCallState> _states = new List<UnityEventCallState>();
        internal List<Delegate> _runtime = new List<Delegate>();

        public void SetPersistentListenerState(int index, UnityEventCallState state) => _states[index] = state;

        protected void AddPersistent(Delegate call)
        {
            _persistent.Add(call);
            _states.Add(UnityEventCallState.RuntimeOnly);
        }

        protected List<Delegate> Calls()
        {
            List<Delegate> calls = new List<Delegate>();
            for (int i = 0; i < _persistent.Count; i++)
            {
                if (_states[i] != UnityEventCallState.Off)
                {
                    calls.Add(_persistent[i]);
                }
            }
            calls.AddRange(_runtime);
            return calls;
        }

        // A clone keeps the persistent listeners, pointed at the clone's parts; run-time listeners are dropped.
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)MemberwiseClone();
            copy._persistent = new List<Delegate>();
            copy._states = new List<UnityEventCallState>(_states);
            copy._runtime = new List<Delegate>();
            foreach (Delegate call in _persistent)
            {
                copy._persistent.Add(call.Target is Object target && map.TryGetValue(target, out Object mapped)
                    ? Delegate.CreateDelegate(call.GetType(), mapped, call.Method)
                    : call);
            }
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => _runtime.Add(call);
        /// <summary>
        /// Unity's run-time UnityEvent has no public method for adding persistent listeners; this
        /// stub adds one so that code can wire listeners the way a scene would.
        /// </summary>
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);

        public void Invoke()
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction)call)();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => _runtime.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
