/*
 * A ScriptableObject asset holding a world-record time per map, with lookups by zero-based map
 * index. GetPercentageOfPersonalRecord turns a player's time into a score compared with that
 * record.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "WorldRecordData", menuName = "WorldRecordData", order = 2)]
public class WorldRecordData : ScriptableObject
{
    public List<MapWorldRecordData> worldRecordData;

    public float GetWorldRecordDataOfMap(int mapID)
    {
        foreach (var rec in worldRecordData)
        {
            // Stored map IDs are 1-based and queries are 0-based, so a record with mapID 3 answers
            // query 2. A map with no record returns 0.
            if ((rec.mapID-1) == mapID)
            {
                return rec.worldRecord;
            }
        }

        return 0f;
    }
        
    public float GetPercentageOfPersonalRecord(int mapID, float time)
    {
        MapWorldRecordData res = null;
        foreach (var rec in worldRecordData)
        {
            if ((rec.mapID-1) == mapID)
            {
                res = rec;
                break;
            }
        }

        if (res == null)
        {
            Debug.LogWarning("MapID: " + mapID + " world record not found");
            return 0f;
        }
        
        var worldRecord = res.worldRecord;
        // Score = 100 - 100 / (time / record)^1.65. With record 30 and time 60, the ratio is 2,
        // 2^1.65 ≈ 3.14, and the score is about 68.1. Matching the record scores 0.
        var max = 100f / Mathf.Pow(time / worldRecord, 1.65f);

        if (time <= 0)
        {
            return 0f;
        }

        return 100f - max;
    }
}

[System.Serializable]
public class MapWorldRecordData
{
    public int mapID;
    public float worldRecord;
    public float ourTime;
}
