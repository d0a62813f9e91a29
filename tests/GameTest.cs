using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the host's scene afresh on its own PlayerPrefs file and reads what the host
/// prints.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;
    private readonly string prefsFile = Path.GetTempFileName();

    protected GameTest()
    {
        PlayerPrefs.FilePath = prefsFile;
        PlayerPrefs.DeleteAll();
        // The record cache outlives a scene; a new prefs file starts it afresh.
        typeof(MapRecordManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
        Console.SetOut(output);
    }

    /// <summary>
    /// Starts the host and runs the commands; returns what they printed.
    /// </summary>
    protected string Start(params string[] commands)
    {
        Host.Start();
        return Run(commands);
    }

    protected string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (var command in commands)
        {
            Host.Execute(command);
        }

        return output.ToString().Substring(start);
    }

    protected static T Find<T>(string name) where T : Component
    {
        return Host.Find(name, true).GetComponent<T>();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(prefsFile);
    }
}
