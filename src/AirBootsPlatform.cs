/*
 * Holds three inspector-tuned values for an air-boots platform, a force, its acceleration and its
 * cap, for other code to read. It applies no force itself.
 */
using MoreMountains.NiceVibrations;
using PlatformEffectorManager;
using UnityEngine;

public class AirBootsPlatform : PlatformBase
{
    [SerializeField] 
    private float airForce = 10.0f;
    [SerializeField] 
    private float forceAcceleration = 10.0f;
    [SerializeField] 
    private float maxAirForce = 20.0f;
    
    public float GetAirForce()
    {
        return airForce;
    }
    
    public float GetForceAcceleration()
    {
        return forceAcceleration;
    }

    public float GetMaxAirForce()
    {
        return maxAirForce;
    }
}
