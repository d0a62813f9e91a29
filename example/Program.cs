using System;

/// <summary>
/// Start: builds scene 0 and runs its frames, one typed command a line, until input ends.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Start();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Host.Execute(line);
        }
    }
}
