/*
 * Tracks an AI difficulty level that rises after a first-place finish and falls otherwise, storing
 * every value in PlayerPrefs through one lazily created shared instance.
 */
using UnityEngine;


public class AILevels
{
    private static AILevels _instance;
    private AILevels() {}


    public static AILevels Instance()
    {
        if (_instance == null){_instance = new AILevels();}
        return _instance;
    }


    public void RaceFinished(int rank)
    {
        if (rank == 1)
        {
            // Caps the raise at AIMaxValue: level 95 plus 5 with a max of 98 stores 98.
            if (CurrentAILevel+IncreaseAmount > FirebaseController.AIMaxValue)
            {
                CurrentAILevel = FirebaseController.AIMaxValue;
            }
            else
            {
                CurrentAILevel += IncreaseAmount;
            }
        }
        else
        {
            // The setter's clamp is the lower bound here, so 12 minus 5 stores 10.
            CurrentAILevel -= DecreaseAmount;
        }
        
        

        Debug.Log("current ai level: " + CurrentAILevel);
    }
    
    public int CurrentAILevel
    {
        // Reads are capped at AIMaxValue, while writes are clamped only to 100.
        get => Mathf.Clamp(PlayerPrefs.GetInt("CurrentAILevel", 10), 10, FirebaseController.AIMaxValue);
        set => PlayerPrefs.SetInt("CurrentAILevel", Mathf.Clamp(value, 10, 100));
    }
    
    public int IncreaseAmount
    {
        get => PlayerPrefs.GetInt("IncreaseAmount", 5);
        set => PlayerPrefs.SetInt("IncreaseAmount", value);
    }
    
    public int DecreaseAmount
    {
        get => PlayerPrefs.GetInt("DecreaseAmount", 5);
        set => PlayerPrefs.SetInt("DecreaseAmount", value);
    }

    public bool AIStartValueTaken
    {
        // Stored as 1 or 0 because PlayerPrefs has no bool type.
        get => PlayerPrefs.GetInt("AIStartValueTaken", 0) == 1;
        set {PlayerPrefs.SetInt("AIStartValueTaken", value? 1 : 0);}
    }
}
