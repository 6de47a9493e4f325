using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

// The tests share the sms table, the gateway's port and the Log folder, so they stay in one class.
public class SMSSenderTests : IDisposable
{
    private HttpListener gateway = new HttpListener();
    /// <summary>
    /// Serve adds queries on the listener thread while the test thread counts, searches or waits on
    /// them, so a thread-safe collection is needed.
    /// </summary>
    private BlockingCollection<NameValueCollection> received = new BlockingCollection<NameValueCollection>();

    public SMSSenderTests()
    {
        // xUnit builds a new instance per test, so each test starts with an empty sms table and a
        // fresh listener.
        Sql("delete from sms");
        gateway.Prefixes.Add("http://127.0.0.1:8086/");
        gateway.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }
    public void Dispose()
    {
        // Closing the listener makes GetContext in Serve throw, ending its loop, and frees port
        // 8086 for the next test.
        gateway.Close();
    }
    // Plays the gateway: keeps each request's query and answers with a message id, or fails.
    private void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext context = gateway.GetContext();
                received.Add(context.Request.QueryString);
                if (context.Request.QueryString["text"] == "gateway fails")
                {
                    // The first test expects this 500 reply to leave IsSend at 0 and write no
                    // Success entry.
                    context.Response.StatusCode = 500;
                }
                byte[] reply = Encoding.ASCII.GetBytes("42");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
        catch (Exception) { }
    }
    private static object Sql(string sql, params object[] values)
    {
        using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["SMS"].ConnectionString))
        using (MySqlCommand command = new MySqlCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            connection.Open();
            return command.ExecuteScalar();
        }
    }
    private static int Insert(string mobile, string text, int hoursOld)
    {
        // One batch on one connection returns the new SMS_ID; EntDate is backdated by hoursOld, so
        // 6 gives a row the sender skips.
        return Convert.ToInt32(Sql("insert into sms (MOBILE_NO, SMS_TEXT, EntDate) values (@p0, @p1, now() - interval @p2 hour); select last_insert_id()", mobile, text, hoursOld));
    }
    private static int IsSend(int id)
    {
        return Convert.ToInt32(Sql("select IsSend from sms where SMS_ID = @p0", id));
    }
    private static string Log(string prefix)
    {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", prefix + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        // A missing file reads as empty, so before and after lengths still compare.
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    [Fact]
    public void SendPassSendsTenDigitNumbersMarksWrongOnesAndSkipsOldRows()
    {
        int sent = Insert("9876543210", "Hello there ~ friend & more + #1", 0);
        int wrong = Insert("12345", "never sent", 0);
        int old = Insert("9876543211", "six hours old", 6);
        int failed = Insert("9876543212", "gateway fails", 0);

        new SMSSender().sendSMS();

        // Only the valid row and the gateway-fails row reach the listener: 12345 isn't ten digits
        // and the third row is six hours old.
        Assert.Equal(2, received.Count);
        NameValueCollection query = received.First(q => q["to"] == "9876543210");
        Assert.Equal("Hello there ~ friend & more + #1", query["text"]);
        Assert.Equal(1, IsSend(sent));
        Assert.Equal(-1, IsSend(wrong));
        Assert.Equal(0, IsSend(old));
        Assert.Equal(0, IsSend(failed));
        Assert.Contains("SMSID-" + sent + " ", Log("Success"));
        Assert.DoesNotContain("SMSID-" + failed + " ", Log("Success"));
        Assert.Contains("Wrong Mobile No : 12345", Log("Failure"));
    }

    [Fact]
    public void LoadSendsAPendingRowAtOnce()
    {
        int id = Insert("9876543210", "at start", 0);
        SMSSender sender = new SMSSender();

        sender.load();
        NameValueCollection query;
        Assert.True(received.TryTake(out query, 10000));
        // The request can arrive before the row is marked, so IsSend is polled for up to ten
        // seconds in 100 ms steps.
        for (int i = 0; i < 100 && IsSend(id) != 1; i++)
        {
            Thread.Sleep(100);
        }
        sender.stop_App();

        Assert.Equal("at start", query["text"]);
        Assert.Equal(1, IsSend(id));
    }

    [Fact]
    public void GatewayAndDatabaseErrorsAreLoggedUnderError()
    {
        SMSSender sender = new SMSSender();
        string before = Log("Error");

        Assert.Equal("-1", sender.SendSMSNEW("http://127.0.0.1:8087/closed"));
        string afterGateway = Log("Error");
        sender.UpdateSMSStatus("");

        Assert.True(afterGateway.Length > before.Length);
        // Reading only what follows the gateway entry ties the syntax error to the empty-id
        // update.
        Assert.Contains("SQL syntax", Log("Error").Substring(afterGateway.Length));
    }
}
