// Stand-in for the Unity engine: UnityEvent and UnityAction; Invoke runs the listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray())
            {
                a();
            }
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.listeners = new List<UnityAction>(listeners);
            return copy;
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray())
            {
                a(arg0);
            }
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent<T0>)MemberwiseClone();
            copy.listeners = new List<UnityAction<T0>>(listeners);
            return copy;
        }
    }
}
