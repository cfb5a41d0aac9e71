// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.EventSystems
// (UIBehaviour, EventSystem): working listeners and selection, no input module or raycasting.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
                calls.Add(call);
        }

        // Every call of that delegate (same target and method) goes.
        protected void RemoveCall(Delegate call) => calls.RemoveAll(c => c.Equals(call));

        // A copy, so listeners added or removed while invoking take effect from the next Invoke.
        protected Delegate[] Calls() => calls.ToArray();

        public void RemoveAllListeners() => calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (var call in Calls())
                ((UnityAction)call)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in Calls())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // The last EventSystem enabled; when it is disabled, the one enabled before it still on.
        public static EventSystem current { get; set; }

        GameObject selected;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

        protected void OnEnable()
        {
            enabledSystems.Add(this);
            current = this;
        }

        protected void OnDisable()
        {
            enabledSystems.Remove(this);
            if (current == this)
                current = enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null;
        }
    }
}
