/*
 * Lazy singleton that times runs and keeps the player's best time per map, stored as JSON under
 * the PlayerPrefs key "MyRecords". StartTimer resets and starts the timer. MyUpdate advances it
 * and raises OnTimeChanged. EndTimer stops it and saves a winning time when it beats the stored
 * record.
 */
using System;
using UnityEngine;

public class MapRecordManager
{
    #region Instance

    private static MapRecordManager _instance;

    private MapRecordManager()
    {
    }

    public static MapRecordManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MapRecordManager();
            }

            return _instance;
        }
    }

    #endregion


    private LevelRecordData _myRecords;

    /// <summary>
    /// Loaded on first read, and an empty stored string gives a new empty record set. The setter
    /// writes the whole set back to PlayerPrefs.
    /// </summary>
    public LevelRecordData MyRecords
    {
        get
        {
            if (_myRecords == null)
            {
                string json = PlayerPrefs.GetString("MyRecords", "");
                if (!string.IsNullOrEmpty(json))
                {
                    _myRecords = JsonUtility.FromJson<LevelRecordData>(json);
                }

                if (_myRecords == null)
                {
                    _myRecords = new LevelRecordData();
                }
            }

            return _myRecords;
        }
        set
        {
            _myRecords = value;
            PlayerPrefs.SetString("MyRecords", JsonUtility.ToJson(value));
        }
    }

    private bool timerActive;
    private float timer;

    public Action<float> OnTimeChanged;

    public void StartTimer()
    {
        timer = 0f;
        timerActive = true;
    }

    public void EndTimer(int currentMapID, bool isWin)
    {
        timerActive = false;

        if (!isWin || GameManager.Instance.IsInBonusMode())
            return;

        // Reading MyRecords here also loads _myRecords, which the next lines use directly. A
        // stored 0 means no record, so any winning time on that map is saved.
        var recordTime = MyRecords.GetTimeOfMap(currentMapID);
        if (recordTime <= 0 || timer < recordTime)
        {
            _myRecords.SaveTimeOfMap(currentMapID, timer);
            MyRecords = _myRecords;
        }

        Debug.Log($"mapID: {currentMapID} finished time: {timer} --- recordTime: {recordTime}");
        Debug.Log($"myrecords: {JsonUtility.ToJson(MyRecords)}");
    }

    public float GetLastTimeOfMap()
    {
        return timer;
    }

    /// <summary>
    /// The class is not a MonoBehaviour, so the timer advances only when a caller invokes this once
    /// per frame.
    /// </summary>
    public void MyUpdate()
    {
        if (timerActive)
        {
            timer += Time.deltaTime;
            OnTimeChanged?.Invoke(timer);
        }
    }
}
