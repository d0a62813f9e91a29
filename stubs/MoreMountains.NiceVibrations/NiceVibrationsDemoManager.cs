// Stand-in for Nice Vibrations (MoreMountains.NiceVibrations): the demo manager type that a field
// names; phones vibrate, this host does not, so it has no members.
using UnityEngine;

namespace MoreMountains.NiceVibrations
{
    public class NiceVibrationsDemoManager : MonoBehaviour
    {
    }
}
