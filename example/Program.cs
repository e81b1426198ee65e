namespace DrabeRia.Example
{
    using System;
    using DrabeRia.Libs;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Requests a support ticket for an email, sends the MB-Check report of this machine for it,
    /// and prints the ticket id and the report's dw_id.
    /// Usage: mono DrabeRia.Example.exe SERVER_URL EMAIL
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DrabeRia.Example.exe SERVER_URL EMAIL");
                return 2;
            }
            ConfigData.ServiceUrlOverride = args[0];
            ConfigData.EmailAddress = args[1];

            RESTAPI ticketApi = new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.POST);
            ticketApi.InitProxyServerSettings();
            if (!ticketApi.PostTicketRequestAsync(new JObject { ["email"] = args[1] }.ToString()).Result)
            {
                Console.Error.WriteLine("No ticket: see " + FileLogger.Instance.LogFilePath);
                return 1;
            }
            Console.WriteLine("ticket id: " + ConfigData.TicketId);

            if (!new SendMbCheckJson().LaunchSendTask().Result)
            {
                Console.Error.WriteLine("The MB-Check report was not sent: see " + FileLogger.Instance.LogFilePath);
                return 1;
            }
            Console.WriteLine("dw_id: " + ConfigData.DuckworthId);
            return 0;
        }
    }
}
