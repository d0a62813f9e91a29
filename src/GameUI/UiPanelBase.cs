using UnityEngine;

namespace GameUI
{
    /// <summary>
    /// Base of the panels that UiManagerNew switches.
    /// </summary>
    public abstract class UiPanelBase : MonoBehaviour
    {
        public virtual void Show(bool value)
        {
            gameObject.SetActive(value);
        }
    }
}
