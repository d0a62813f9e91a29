/*
 * Holds a level's scene references and keeps player ranks updated while a round runs. Start takes
 * the active players from GameManager and passes them, with the finish position, to navMesh. It
 * also subscribes to the game start and finish events that toggle isGamePlaying; OnDestroy removes
 * those handlers. Update asks navMesh to recompute ranks every frame while playing, except in
 * bonus mode. SetGoldType shows at most one of the two gold paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level : MonoBehaviour
{
    public List<Controller> players = new List<Controller>();

    public GameObject startPosition;
    public Transform finishPosition;
    public Vector3 startDirection;

    public NavMeshManager navMesh;

    public GameObject props;

    public bool isGamePlaying;

    public GameObject normalGoldPath, bonusGoldPath;

    void Start()
    {
        // Replaces the inspector-assigned list with GameManager's active players.
        players = GameManager.Instance.GetActivePlayers();
        navMesh.InitNavMesh(players, finishPosition.position);
        GameManager.GameStartedEvent += OnGameStarted;
        GameManager.GameFinishedEvent += GameManager_GameFinishedEvent;
    }

    private void GameManager_GameFinishedEvent(GameManager.GameMode arg1, int arg2)
    {
        isGamePlaying = false;
    }

    private void OnGameStarted(Level obj)
    {
        isGamePlaying = true;
    }

    void OnEnable()
    {
        // Props are hidden first and shown again only when a SettingsManager exists and its
        // useProps is set, so without SettingsManager they stay hidden.
        if (props != null)
        {
            props.SetActive(false);
        }

        if (props != null && SettingsManager.instance != null)
        {
            props.SetActive(SettingsManager.instance.useProps);
        }
    }

    void Update()
    {
        if (!isGamePlaying || GameManager.Instance.IsInBonusMode())
            return;

        UpdateRanks();
    }
    
    private IEnumerator SlowUpdate()
    {
        while (isGamePlaying)
        {
            UpdateRanks();
            yield return new WaitForSeconds(0.2f);
        }
    }

    private void UpdateRanks()
    {
        navMesh.UpdateRanks();
    }

    public Vector3 GetStartPosition()
    {
        return startPosition.transform.position;
    }

    void OnDestroy()
    {
        isGamePlaying = false;
        GameManager.GameStartedEvent -= OnGameStarted;
        GameManager.GameFinishedEvent -= GameManager_GameFinishedEvent;
    }

    public void SetGoldType(LevelGoldType type)
    {
        // Each listed case sets both paths explicitly, so the previous type's path does not stay
        // visible; a null path is skipped.
        switch (type)
        {
            case LevelGoldType.None:
                if (normalGoldPath != null)
                {
                    normalGoldPath.SetActive(false);
                }

                if (bonusGoldPath != null)
                {
                    bonusGoldPath.SetActive(false);
                }

                break;
            case LevelGoldType.Normal:
                if (normalGoldPath != null)
                {
                    normalGoldPath.SetActive(true);
                }

                if (bonusGoldPath != null)
                {
                    bonusGoldPath.SetActive(false);
                }

                break;
            case LevelGoldType.Bonus:
                if (normalGoldPath != null)
                {
                    normalGoldPath.SetActive(false);
                }

                if (bonusGoldPath != null)
                {
                    bonusGoldPath.SetActive(true);
                }

                break;
        }
    }
}
