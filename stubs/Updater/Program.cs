// Stand-in for RetroIM_Updater.exe, the program that UpdateChecker.StartUpdateAsync starts with
// the downloaded installer's path. It installs nothing: it checks that the installer exists and
// writes one line naming it to updater.log beside itself and to its console.
using System;
using System.IO;

internal static class Program
{
    private static int Main(string[] args)
    {
        string installer = args.Length > 0 ? args[0] : "";
        string line = File.Exists(installer)
            ? $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} would install {installer}"
            : $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} installer not found: {installer}";
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.log"), line + Environment.NewLine);
        return File.Exists(installer) ? 0 : 1;
    }
}
