using UnityEngine;

namespace PlatformEffectorManager
{
    /// <summary>
    /// Pushes the runner up while its last platform is an AirBootsPlatform. The push starts at the
    /// platform's air force and grows by its acceleration each second up to its maximum.
    /// </summary>
    public class AirBootsEffector : MonoBehaviour, IStopControl
    {
        private Controller controller;

        private AirBootsPlatform activePlatform;

        private float currentForce;

        private void Awake()
        {
            controller = GetComponent<Controller>();
        }

        private void FixedUpdate()
        {
            AirBootsPlatform platform = controller.GetLastPlatform() as AirBootsPlatform;

            if (platform != activePlatform)
            {
                activePlatform = platform;
                currentForce = platform != null ? platform.GetAirForce() : 0;
            }

            if (platform == null)
                return;

            controller.AddForce(Vector3.up * currentForce, ForceMode.Acceleration);

            currentForce = Mathf.Min(currentForce + platform.GetForceAcceleration() * Time.deltaTime,
                platform.GetMaxAirForce());
        }

        public void StopControl()
        {
            activePlatform = null;
            currentForce = 0;
        }
    }
}
