/*
 * Static accessors for values kept in PlayerPrefs: game count, completed map IDs, a one-time
 * completion flag and the no-ads purchase state. Each read and write goes straight to PlayerPrefs,
 * so no state is cached here. BannerHeight is the exception: it is a plain static field and is not
 * saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;

public class Values
{
    public static int GameCount
    {
        get
        {
            return PlayerPrefs.GetInt("GameCount", 0);
        }
        set
        {
            PlayerPrefs.SetInt("GameCount", value);
        }
    }

    public static List<int> GetCompletedMapIDs()
    {
        // IDs are stored as one underscore-joined string. "3_7_12" gives [3, 7, 12], and pieces
        // that fail to parse are skipped.
        string[] mapIds = CompletedMapIDs.Split('_');
        List<int> returnList = new List<int>();
        foreach (var id in mapIds)
        {
            int result;
            if (Int32.TryParse(id, out result))
            {
                returnList.Add(result);
            }
        }

        return returnList;
    }

    public static string CompletedMapIDs
    {
        get
        {
            return PlayerPrefs.GetString("CompletedMapIDs", "");
        }
        set
        {
            PlayerPrefs.SetString("CompletedMapIDs", value);
        }
    }

    public static bool OldUserCompletedMapIDsOperationFinished
    {
        get
        {
            // Bools are stored as ints; only 1 reads as true.
            return (PlayerPrefs.GetInt("OldUserCompletedMapIDsOperationFinished", 0) == 1);
        }
        set
        {
            PlayerPrefs.SetInt("OldUserCompletedMapIDsOperationFinished", value ? 1 : 0);
        }
    }

    public static bool NoAds
    {
        get
        {
            // Stored encrypted through EncryptManager. Only an exact decrypted "True" counts as
            // purchased, and any other value gives false.
            string noAds = EncryptManager.Decrypt(PlayerPrefs.GetString("NoAds", ""));
       
            if (noAds.Equals("True"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        set
        {
            if (value)
            {
                string val = "True";
                PlayerPrefs.SetString("NoAds", EncryptManager.Encrypt(val));
            }
            else
            {
                string val = "False";
                PlayerPrefs.SetString("NoAds", EncryptManager.Encrypt(val));
            }
        }
    }

    public static float BannerHeight = 0f;
}
