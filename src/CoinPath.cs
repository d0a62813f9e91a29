/*
 * Provides CoinManager with a coin type, a coin spacing and the SplineComputer on the same
 * GameObject. The computer is cached in Awake, so GetComputer returns null before that.
 */
using UnityEngine;
using Dreamteck.Splines;

public class CoinPath : MonoBehaviour
{
    [SerializeField] 
    private CoinType coinType;
    
    private SplineComputer computer;
    
    [SerializeField]
    private float coinDisance = 3.0f;
    
    void Awake()
    {
        computer = GetComponent<SplineComputer>();
    }

    public SplineComputer GetComputer()
    {
        return computer;
    }
    
    public float GetCoinDistance()
    {
        return coinDisance;
    }

    public CoinType GetPathType() {
        return coinType;
    }
}
