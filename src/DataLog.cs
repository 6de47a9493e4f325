using System;
using System.IO;

public class DataLog
{
    // Chooses the log file: one file per prefix and day.
    public string strPrefix;

    public void GeneralLog(string text)
    {
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, strPrefix + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        File.AppendAllText(file, text + Environment.NewLine);
    }
}
