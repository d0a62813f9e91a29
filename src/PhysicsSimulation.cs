using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Computes jump paths with a runner of its own that does not race. Only that runner's body moves.
/// </summary>
public class PhysicsSimulation : MonoBehaviour
{
    public static PhysicsSimulation Instance;

    [SerializeField] private Controller simulationPlayer;

    [SerializeField] private int maxSteps = 500;

    private Vector3 startPosition;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Jumps the simulation runner off the swing from start and returns its positions, one a
    /// fixed step, until it lands or maxSteps is reached.
    /// </summary>
    public List<Vector3> SwingSimulation(Vector3 start, Swing swing)
    {
        List<Vector3> path = new List<Vector3>();
        Rigidbody body = simulationPlayer.GetRigidbody();

        startPosition = simulationPlayer.transform.position;
        simulationPlayer.transform.position = start;
        simulationPlayer.SwingJumpSimulate(swing.GetExitDirection() * simulationPlayer.GetJumpPower());

        bool inAir = start.y > 0;

        for (int i = 0; i < maxSteps; i++)
        {
            simulationPlayer.SimulatePhysics(Time.fixedDeltaTime);
            simulationPlayer.transform.position += body.velocity * Time.fixedDeltaTime;
            path.Add(simulationPlayer.transform.position);

            if (simulationPlayer.transform.position.y > 0)
                inAir = true;
            else if (inAir)
                break;
        }

        return path;
    }

    public void ResetPlayer()
    {
        simulationPlayer.ResetVelocity();
        simulationPlayer.transform.position = startPosition;
    }
}
