// Stand-in for Unity's UnityEngine.Events: callbacks that UI controls raise (Button.onClick,
// TMP_InputField.onEndEdit). Only runtime listeners; no persistent (inspector) calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        /// <summary>
        /// Calls the listeners registered when the call starts; changes made by a listener apply
        /// from the next call.
        /// </summary>
        public void Invoke()
        {
            foreach (var call in _listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            _listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var call in _listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
