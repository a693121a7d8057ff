// Stand-in for the Unity engine: UnityEvent and UnityAction; Invoke runs the listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy(Func<object, object> remap);

        // A listener on an object of a copied tree calls that object's copy, as a saved listener does.
        internal static T Retarget<T>(T call, Func<object, object> remap) where T : Delegate
        {
            object target = remap(call.Target);
            return target == call.Target ? call : (T)Delegate.CreateDelegate(typeof(T), target, call.Method);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>
        /// There is no RemoveListener or RemoveAllListeners here, so an added listener stays for
        /// the life of the event, while Unity's UnityEvent has both.
        /// </summary>
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray())
            {
                a();
            }
        }

        internal override UnityEventBase Copy(Func<object, object> remap)
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.listeners = listeners.Select(a => Retarget(a, remap)).ToList();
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

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray())
            {
                a(arg0);
            }
        }

        internal override UnityEventBase Copy(Func<object, object> remap)
        {
            var copy = (UnityEvent<T0>)MemberwiseClone();
            copy.listeners = listeners.Select(a => Retarget(a, remap)).ToList();
            return copy;
        }
    }
}
