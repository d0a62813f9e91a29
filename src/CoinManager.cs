/*
 * Keeps a pool of coins per CoinType. CreateLevelCoins returns every active coin to the pool, then
 * lays coins along each CoinPath spline in the scene. PoolCoin is the collection path: it plays a
 * particle, counts the coin and adds one to GameManager.GoldCount. PoolAllCoins counts nothing.
 * Update spins every active coin's goldTransform to one shared angle.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinManager : MonoBehaviour
{
    [SerializeField]
    private List<Coin> coinPrefabs = new List<Coin>();
    [SerializeField]
    private List<Coin> coinPool = new List<Coin>();
    [SerializeField]
    private List<Coin> activeCoins = new List<Coin>();

    [SerializeField] private List<ParticleSystem> coinCollectedParticles = new List<ParticleSystem>();
    private int coinCollectedParticleIndex = 0;
    
    public static CoinManager instance;
    public int collectedCoinCountInOneLevel = 0;
    public MoreMountains.NiceVibrations.NiceVibrationsDemoManager vibrationsManager;

    private float rotateValue;

    private ParticleSystem _particleSystem;

    public Coin GetCoin(CoinType type)
    {
        // The first pooled coin of the requested type is reused. Otherwise a clone of the prefab
        // with that type is created, which requires such a prefab in coinPrefabs.
        var coin = coinPool.Find(c => c.type == type);

        if (coin != null)
        {
            coin.gameObject.SetActive(true);
            coinPool.Remove(coin);
            activeCoins.Add(coin);
            return coin;
        }

        var newCoin = Instantiate(coinPrefabs.Find(c => c.type == type).gameObject).GetComponent<Coin>();
        activeCoins.Add(newCoin);
        newCoin.gameObject.hideFlags = HideFlags.HideInHierarchy;
        return newCoin;
    }

    public void PoolCoin(Coin coin)
    {
        PlayCoinCollectedParticle(coin.goldTransform.position);
        coin.gameObject.SetActive(false);
        activeCoins.Remove(coin);
        coinPool.Add(coin);
    }
    
    public void PoolAllCoins()
    {
        // activeCoins is cleared after the loop because removing items inside the foreach would
        // break the enumeration.
        foreach (var coin in activeCoins)
        {
            coin.gameObject.SetActive(false);
            coinPool.Add(coin);
        }
        
        activeCoins.Clear();
    }

    void Awake()
    {
        instance = this;
    }
    
    void Update()
    {
        // Adds 120 degrees per second, shared by all coins so they spin in step.
        rotateValue += 120 * Time.deltaTime;
        foreach (var coin in activeCoins)
        {
            coin.goldTransform.localEulerAngles = new Vector3(0, rotateValue, 0);
        }
    }

    public void CreateLevelCoins()
    {
        collectedCoinCountInOneLevel = 0;
        PoolAllCoins();
        
        var coinPaths = FindObjectsOfType<CoinPath>();

        foreach (var path in coinPaths)
        {
            CreatePath(path);
        }
    }

    private void CreatePath(CoinPath path)
    {
        double position = 0;
        float distanceThreshold = path.GetCoinDistance();
        // A coin goes at the start, then one every distanceThreshold along the spline while the
        // percent stays below 1. The distance must be positive for the position to advance.
        while (position < 1f) {
            
            Vector3 position3 = path.GetComputer().Evaluate(position).position;
            GetCoin(path.GetPathType()).transform.position = position3;
            position = path.GetComputer().Travel(position, distanceThreshold, Dreamteck.Splines.Spline.Direction.Forward);
        }
    }
    
    private void PlayCoinCollectedParticle(Vector3 pos)
    {
        collectedCoinCountInOneLevel++;
        GameManager.Instance.GoldCount = GameManager.Instance.GoldCount + 1;
        
        // The particles are reused round robin: with three systems, the fourth collection replays
        // the first one at the new position.
        _particleSystem = coinCollectedParticles[coinCollectedParticleIndex % coinCollectedParticles.Count];
        
        _particleSystem.gameObject.SetActive(true);
        _particleSystem.transform.position = pos;
        _particleSystem.Play();

        coinCollectedParticleIndex++;
    }
}
