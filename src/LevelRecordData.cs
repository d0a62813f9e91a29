/*
 * Serializable save data for per-map best times and per-map player counts, shaped for Unity's
 * JsonUtility with public fields and Serializable classes. Entries written through SaveTimeOfMap
 * keep one MapData per map ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelPlayerInfo
{
    public List<LevelInfo> levelInfos;

    public LevelPlayerInfo()
    {
        levelInfos = new List<LevelInfo>();
    }
}

[Serializable]
public class LevelInfo
{
    public int mapID;
    public int playerCount;

    public LevelInfo(int id, int playerCount)
    {
        mapID = id;
        this.playerCount = playerCount;
    }
}

[Serializable]
public class LevelRecordData
{
    public List<MapData> mapData;

    public LevelRecordData()
    {
        mapData = new List<MapData>();
    }

    /// <summary>
    /// Returns the first matching entry's time, or 0 when the map has no entry, so callers treat 0
    /// as no record.
    /// </summary>
    public float GetTimeOfMap(int mapID)
    {
        foreach (var map in mapData)
        {
            if (map.mapID == mapID)
            {
                return map.time;
            }
        }

        return 0;
    }

    /// <summary>
    /// An existing entry is only ever lowered, e.g. a stored 30 stays when 35 is saved and becomes
    /// 28 when 28 is saved. An unknown map ID appends a new entry with the given time.
    /// </summary>
    public void SaveTimeOfMap(int mapID, float time)
    {
        MapData data;
        for (int i = 0; i < mapData.Count; i++)
        {
            if (mapData[i].mapID == mapID)
            {
                if (mapData[i].time > time)
                {
                    mapData[i].time = time;   
                }

                return;
            }
        }

        data = new MapData();
        data.mapID = mapID;
        data.time = time;
        mapData.Add(data);
    }
}

[Serializable]
public class MapData
{
    public int mapID;
    public float time;
}
