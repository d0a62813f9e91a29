using UnityEngine;

/// <summary>
/// The part of a SwingRotate that a runner holds.
/// </summary>
public class Swing : MonoBehaviour
{
    /// <summary>
    /// The swing's tangent here, pointing the way the parent swings now.
    /// </summary>
    public Vector3 GetExitDirection()
    {
        SwingRotate swingRotate = GetComponentInParent<SwingRotate>();

        Vector3 radius = transform.position - swingRotate.transform.position;

        return (Quaternion.Euler(0, 0, 90) * radius).normalized * swingRotate.SwingDirection();
    }
}
