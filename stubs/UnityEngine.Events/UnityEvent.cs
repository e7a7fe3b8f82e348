// Stand-in for UnityEngine.Events' UnityAction and UnityEvent: a plain listener list that Invoke calls in order;
// an Instantiate'd copy gets its own list, its listeners bound to a copied object's method calling the copy's.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        /// <summary>As Instantiate copies an event: a new one, whose listeners bound to a copied object's method call the copy's.</summary>
        internal UnityEvent CopyFor(IDictionary<object, object> in_copies)
        {
            UnityEvent copy = (UnityEvent)System.Activator.CreateInstance(GetType(), true);
            foreach (UnityAction call in m_listeners)
            {
                copy.m_listeners.Add(call.Target != null && in_copies.TryGetValue(call.Target, out object target) ? (UnityAction)System.Delegate.CreateDelegate(typeof(UnityAction), target, call.Method) : call);
            }
            return copy;
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
            {
                call();
            }
        }
    }
}
