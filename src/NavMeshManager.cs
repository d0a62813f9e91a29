using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Ranks the level's runners. Distances to the finish are straight lines.
/// </summary>
public class NavMeshManager : MonoBehaviour
{
    private List<Controller> players = new List<Controller>();

    private Vector3 finishPosition;

    public void InitNavMesh(List<Controller> players, Vector3 finishPosition)
    {
        this.players = players;
        this.finishPosition = finishPosition;
    }

    /// <summary>
    /// In a fixed-lap race the finished runners keep their finishing places. In battle royale the
    /// finished runners are the ones out, so only the live ones are ranked. The rest follow, more
    /// laps first, then nearer the finish first.
    /// </summary>
    public void UpdateRanks()
    {
        List<Controller> finishedPlayers = GameManager.Instance.GetFinishedPlayers();

        int rank = 0;

        if (GameManager.Instance.GetCurrentGameMode() == GameManager.GameMode.fixedLap)
        {
            foreach (var player in finishedPlayers)
            {
                rank++;
                player.UpdateRank(rank);
            }
        }

        var racingPlayers = players.Where(player => !finishedPlayers.Contains(player))
            .OrderByDescending(player => player.GetLapCount())
            .ThenBy(player => Vector3.Distance(player.transform.position, finishPosition));

        foreach (var player in racingPlayers)
        {
            rank++;
            player.UpdateRank(rank);
        }
    }
}
