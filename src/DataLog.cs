using System;
using System.IO;

public class DataLog
{
    // Chooses the log file: one file per prefix and day.
    public string strPrefix;

    public void GeneralLog(string text)
    {
        string folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DataLog).Assembly.CodeBase).LocalPath), "Log");
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, strPrefix + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        File.AppendAllText(file, text + Environment.NewLine);
    }
}
