using System.ServiceProcess;

// The Windows service: its host calls OnStart and OnStop.
public class SMSService : ServiceBase
{
    private SMSSender sender = new SMSSender();

    protected override void OnStart(string[] args)
    {
        sender.load();
    }
    protected override void OnStop()
    {
        sender.stop_App();
    }
    public static void Main()
    {
        ServiceBase.Run(new SMSService());
    }
}
