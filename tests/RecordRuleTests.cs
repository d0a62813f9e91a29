/*
 * Checks the stored figures with no level loaded: the AI level floor, per-map best times in
 * LevelRecordData and through MapRecordManager's timer and PlayerPrefs, world-record lookup and
 * scoring, the completed-map id list and the text table's parser. Some tests share global state:
 * PlayerPrefs, the MapRecordManager singleton that ForgetRecords resets by reflection, and
 * Values.CompletedMapIDs. TimedRun must call StartTimer before EndTimer, and the number of frames
 * it runs sets the recorded time.
 */
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of the stored figures and texts: AI level, records, world records, completed maps
/// and the texts' parser.
/// </summary>
public class RecordRuleTests : GameTest
{
    [Fact]
    public void AiLevelFallsNoLowerThanTen()
    {
        var levels = AILevels.Instance();
        // Starting from 12, a fifth-place finish ends at 10, the floor the test name states.
        levels.CurrentAILevel = 12;
        levels.RaceFinished(5);
        Assert.Equal(10, levels.CurrentAILevel);
    }

    [Fact]
    public void ARecordOnlyLowers()
    {
        var records = new LevelRecordData();
        // A map with no saved time reads 0, so 0 stands for no record.
        Assert.Equal(0, records.GetTimeOfMap(1));

        records.SaveTimeOfMap(1, 20);
        // 25 is slower than the stored 20, so the stored 20 stays.
        records.SaveTimeOfMap(1, 25);
        Assert.Equal(20, records.GetTimeOfMap(1));
        records.SaveTimeOfMap(1, 15);
        Assert.Equal(15, records.GetTimeOfMap(1));
        // Records are kept per map, so map 2 is untouched by map 1's saves.
        Assert.Equal(0, records.GetTimeOfMap(2));
    }

    [Fact]
    public void OnlyAFirstOrFasterWinIsSavedAndTheRecordsComeBackFromPlayerPrefs()
    {
        Start();
        var manager = MapRecordManager.Instance;
        Assert.Equal(0, manager.MyRecords.GetTimeOfMap(0));

        float first = TimedRun(manager, 60, true);
        Assert.Equal(first, manager.MyRecords.GetTimeOfMap(0));

        // Equal, slower and lost runs leave the stored value untouched.
        PlayerPrefs.SetString("MyRecords", "untouched");
        TimedRun(manager, 60, true);
        TimedRun(manager, 90, true);
        // At 30 frames this lost run would be faster than the record, but it is not saved.
        TimedRun(manager, 30, false);
        Assert.Equal("untouched", PlayerPrefs.GetString("MyRecords"));
        Assert.Equal(first, manager.MyRecords.GetTimeOfMap(0));

        float faster = TimedRun(manager, 30, true);
        Assert.True(faster < first);

        // A new session reads them back from PlayerPrefs.
        ForgetRecords();
        Assert.Equal(faster, MapRecordManager.Instance.MyRecords.GetTimeOfMap(0));
    }

    /// <summary>
    /// Times a run on map 0 and returns the manager's last time, so more frames give a larger time;
    /// the 30-frame run is asserted faster than the 60-frame one.
    /// </summary>
    private static float TimedRun(MapRecordManager manager, int frames, bool win)
    {
        manager.StartTimer();
        Host.RunFrames(frames);
        manager.EndTimer(0, win);
        return manager.GetLastTimeOfMap();
    }

    private static void ForgetRecords()
    {
        // Clears the private static singleton, so the next Instance access builds a new manager
        // that must read the records back from PlayerPrefs.
        typeof(MapRecordManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void WorldRecordsAreLookedUpZeroBasedAndScored()
    {
        var data = ScriptableObject.CreateInstance<WorldRecordData>();
        data.worldRecordData = new[] { new MapWorldRecordData { mapID = 1, worldRecord = 10 }, new MapWorldRecordData { mapID = 2, worldRecord = 20 } }.ToList();

        // Index 1 returns the second entry's 20, and index 2, past both entries, returns 0.
        Assert.Equal(20, data.GetWorldRecordDataOfMap(1));
        Assert.Equal(0, data.GetWorldRecordDataOfMap(2));

        Assert.Equal(0, data.GetPercentageOfPersonalRecord(0, 10), 3);
        // Twice the world record scores 100 − 100 / 2^1.65 ≈ 100 − 31.9 = 68.1, a time equal to it
        // scores 0, and one faster than it scores below 0.
        Assert.Equal(100 - 100 / System.Math.Pow(2, 1.65), data.GetPercentageOfPersonalRecord(0, 20), 3);
        Assert.True(data.GetPercentageOfPersonalRecord(1, 15) < 0);
        // A zero time and an unknown map both score 0.
        Assert.Equal(0, data.GetPercentageOfPersonalRecord(0, 0));
        Assert.Equal(0, data.GetPercentageOfPersonalRecord(5, 12));
    }

    [Fact]
    public void CompletedMapIdsSkipTheBadParts()
    {
        // Splitting on underscores leaves empty pieces and "x", and only the numbers 3, 7 and 12
        // are kept.
        Values.CompletedMapIDs = "3__7_x_12_";
        Assert.Equal(new[] { 3, 7, 12 }, Values.GetCompletedMapIDs());
    }

    [Fact]
    public void TextsMarkAKeyTwiceAnEmptyTextAndAMissingKey()
    {
        Start("wait 0.1");
        var texts = MultiLanguageControl.Instance;
        // A key that is not in the table comes back as the key followed by "[EN] No Text defined".
        Assert.Equal("noSuchKey[EN] No Text defined", texts.GetText("noSuchKey"));

        var xml = new XmlDocument();
        xml.LoadXml("<Texts><TextKey name='twice'><EN>a</EN></TextKey><TextKey name='twice'><EN>b</EN></TextKey>"
            + "<TextKey name='blank'><EN></EN></TextKey><TextKey name='turkishOnly'><TR>t</TR></TextKey></Texts>");
        // AddContent is private, so it is invoked by reflection with the root element to merge
        // these keys into the table that is already loaded.
        typeof(MultiLanguageControl).GetMethod("AddContent", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(texts, new object[] { xml.DocumentElement });

        Assert.Equal("twice has been found multiple times in the XML allowed only once!", texts.GetText("twice"));
        Assert.Equal("No Text for blank found", texts.GetText("blank"));
        // A key with only Turkish text gets the same message as an unknown key.
        Assert.Equal("turkishOnly[EN] No Text defined", texts.GetText("turkishOnly"));
        // The keys loaded at start are still there after the merge.
        Assert.Equal("Tap to start", texts.GetText("tapToStart"));
    }
}
