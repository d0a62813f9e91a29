using UnityEngine;

/// <summary>
/// A level platform that becomes the last platform of the runner whose body enters its trigger.
/// </summary>
public abstract class PlatformBase : MonoBehaviour
{
    protected virtual void OnTriggerEnter(Collider other)
    {
        Controller controller = other.GetComponent<Controller>();

        if (controller != null)
            controller.SetLastPlatform(this);
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        Controller controller = other.GetComponent<Controller>();

        if (controller != null && controller.GetLastPlatform() == this)
            controller.ResetLastPlatform();
    }
}
