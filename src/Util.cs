using System;
using System.Configuration;

public static class Util
{
    public static string getApp(string key)
    {
        return ConfigurationManager.AppSettings[key];
    }
    // Text of a value; empty for null or DBNull.
    public static string GetString(object value)
    {
        return Convert.ToString(value);
    }
    // The number in a value; 0 when it holds none.
    public static int GetInt(object value)
    {
        int number;
        int.TryParse(GetString(value), out number);
        return number;
    }
}
