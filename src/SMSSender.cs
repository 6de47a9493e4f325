/*
 * Sends pending SMS rows from a MySQL table through an HTTP gateway at a fixed interval and
 * records each row's outcome. load starts a timer, and each tick starts a background worker unless
 * it is still busy, so only one sending pass runs at a time. The worker pings a host first and
 * sends only if the ping succeeds. A pass reads recent unsent rows, fills a configured URL
 * template for each row, and gathers the IDs of sent and failed rows into quoted, comma-separated
 * lists. Each list is then written back with one update.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using System.Net;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;

public class SMSSender
{
    /// <summary>
    /// Call this once to start the service. It runs one pass at once, and later passes come only
    /// from timer ticks, spaced by SyncInterval in milliseconds.
    /// </summary>
    public void load()
    {
        timer1.Interval = Util.GetInt(Util.getApp("SyncInterval"));
        timer1.Elapsed += new ElapsedEventHandler(this.time_Elapsed);
        timer1.Enabled = true;
        timer1.Start();
        bwWork.DoWork += new DoWorkEventHandler(bwWork_DoWork);
        bwWork.RunWorkerAsync();
    }
    /// <summary>
    /// A reachability check only. Any exception is logged under the "Internet" prefix and returns
    /// false, so that pass is skipped.
    /// </summary>
    public bool checkInternetConnection()
    {
        bool internet = false;
        try
        {
            string myHost = "google.com";
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            // The timeout is 5 s, Ping's default; any non-success status or exception counts as offline.
            System.Net.NetworkInformation.PingReply pingReply = ping.Send(myHost, 5000);
            internet = (pingReply.Status == System.Net.NetworkInformation.IPStatus.Success);//Request will return True if you are connected to the internet and False if you are not
        }
        catch (Exception x)
        {
            DataLog objLog = new DataLog();
            objLog.strPrefix = "Internet";
            objLog.GeneralLog(DateTime.Now + "  " + x.GetBaseException().ToString());
            internet = false;
        }
        return internet;
    }
    private void bwWork_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
        if (checkInternetConnection())
        {
            sendSMS();
        }
    }
    /// <summary>
    /// The IsBusy check drops a tick while a pass is still running, because RunWorkerAsync throws
    /// InvalidOperationException on a busy worker.
    /// </summary>
    private void time_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (!bwWork.IsBusy)
        {
            bwWork.RunWorkerAsync();
        }
    }
    /// <summary>
    /// Only the timer stops, so a pass already running still finishes.
    /// </summary>
    public void stop_App()
    {
        timer1.Stop();
    }
    public DataTable getSMSList()
    {

        // Picks rows still at IsSend=0 with EntDate about five hours old or newer. hour()
        // truncates, so a row 5h59m old still matches. Older rows stay at 0 but are no longer
        // picked up.
        string Sql = "select SMS_ID,MOBILE_NO,SMS_TEXT from sms where IsSend=0  and hour(timediff(now(),EntDate))<=5 ";
        return db.GetDataTable(Sql);
    }
    public void sendSMS()
    {
        try
        {
            DataTable dtMsg = getSMSList();
            string sId = string.Empty;
            string sIdError = string.Empty;
            DataLog objLog = new DataLog();
            if (dtMsg != null && dtMsg.Rows.Count > 0)
            {
                foreach (DataRow dr in dtMsg.Rows)
                {
                    try
                    {
                        string url = Util.getApp("URL");
                        // Numbers that are not exactly 10 characters are never sent. The row is
                        // marked -1 at once, on its own.
                        if (Util.GetString(dr["MOBILE_NO"]).Length == 10)
                        {
                            // The configured URL writes query separators as "~". This runs before
                            // substitution, and the text is escaped, so it reaches the gateway whole.
                            url = url.Replace("~", "&");
                            url = url.Replace("MOBILENO", Util.GetString(dr["MOBILE_NO"]));
                            url = url.Replace("SMSTEXT", Uri.EscapeDataString(Util.GetString(dr["SMS_TEXT"])));
                            // A failed gateway call leaves the row at IsSend=0, so a later pass sends it again.
                            if (SendSMSNEW(url) == "-1")
                            {
                                continue;
                            }
                            objLog.strPrefix = "Success";
                            objLog.GeneralLog("SMSID-" + Util.GetString(dr["SMS_ID"]) + "  " + DateTime.Now.ToString());
                            // Builds the list that goes inside IN (...). For example, IDs 7 and 9
                            // give '7','9'.
                            if (sId == string.Empty)
                            {
                                sId += "'" + MySqlHelper.EscapeString(Util.GetString(dr["SMS_ID"])) + "'";
                            }
                            else
                            {
                                sId = sId + "," + "'" + MySqlHelper.EscapeString(Util.GetString(dr["SMS_ID"])) + "'";
                            }
                        }
                        else
                        {
                            string failSql = "update sms set IsSend=-1 where SMS_ID='" + MySqlHelper.EscapeString(Util.GetString(dr["SMS_ID"])) + "' ";
                            db.ExecuteDML(failSql);
                            objLog.strPrefix = "Failure";
                            objLog.GeneralLog("Wrong Mobile No : " + Util.GetString(dr["MOBILE_NO"]));
                        }

                    }
                    catch (Exception x)
                    {
                        // An exception while handling a row puts its ID in the error list, so the
                        // row is marked -1 and never retried. A gateway failure is different,
                        // because SendSMSNEW catches it itself.
                        if (sIdError == string.Empty)
                        {
                            sIdError += "'" + MySqlHelper.EscapeString(Util.GetString(dr["SMS_ID"])) + "'";
                        }
                        else
                        {
                            sIdError = sIdError + "," + "'" + MySqlHelper.EscapeString(Util.GetString(dr["SMS_ID"])) + "'";
                        }
                        objLog.strPrefix = "Failure";
                        objLog.GeneralLog(x.Message + ",SMSID-" + Util.GetString(dr["SMS_ID"]));
                    }
                }
                // Status updates run only after the whole loop. If the process stops mid-pass,
                // rows already sent stay at 0 and go out again.
                if (sId != string.Empty)
                {
                    UpdateSMSStatus(sId);
                }
                if (sIdError != string.Empty)
                {
                    UpdateSMSError(sIdError);
                }
            }
        }
        catch (Exception x)
        {
            dl.GeneralLog(x.Message);
        }
    }
    /// <summary>
    /// Posts an empty body to the filled URL and returns the reply decoded as ASCII. Any exception
    /// is logged and returns "-1", and the caller treats every other reply as a success.
    /// </summary>
    public string SendSMSNEW(string Path)
    {
        try
        {
            using (WebClient client = new WebClient())
            {
                string outXML = "";

                byte[] PostItems = System.Text.Encoding.ASCII.GetBytes(outXML);

                client.Headers.Add("User-Agent: Other");
                client.Headers.Add("Content-Type", "text/xml");
                client.Encoding = Encoding.UTF8;

                byte[] ret = client.UploadData(Path, PostItems);

                return System.Text.Encoding.ASCII.GetString(ret);
            }
        }
        catch (Exception ex)
        {
            dl.strPrefix = "Error";
            dl.GeneralLog(ex.Message);
            return "-1";
        }
    }
    /// <summary>
    /// The list is inserted as it is. Callers pass IDs that are already escaped and quoted. On a
    /// database error the failure is logged and the rows keep their old status.
    /// </summary>
    public void UpdateSMSStatus(string SMSID_List)//Update status to Success
    {
        try
        {
            string Sql = "update sms set IsSend=1 where SMS_ID in (" + SMSID_List + ")";
            db.ExecuteDML(Sql);
        }
        catch (Exception ex)
        {
            dl.strPrefix = "Error";
            dl.GeneralLog(ex.Message);
        }
    }
    /// <summary>
    /// Works like UpdateSMSStatus but sets -1, so these rows drop out of later selections.
    /// </summary>
    public void UpdateSMSError(string Error_List)
    {
        try
        {
            string Sql = "update sms set IsSend=-1 where SMS_ID in (" + Error_List + ")";
            db.ExecuteDML(Sql);
        }
        catch (Exception ex)
        {
            dl.strPrefix = "Error";
            dl.GeneralLog(ex.Message);
        }
    }

    /// <summary>
    /// These instances are shared by the worker's pass and the logging in its helper methods.
    /// </summary>
    private DBmanager db = new DBmanager();
    private DataLog dl = new DataLog();
    private BackgroundWorker bwWork = new BackgroundWorker();
    private System.Timers.Timer timer1 = new System.Timers.Timer();
}
