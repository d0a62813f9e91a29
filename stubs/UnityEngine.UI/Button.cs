// Stand-in for Unity UI's Button (UnityEngine.UI): a press raises onClick; the host presses it.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
