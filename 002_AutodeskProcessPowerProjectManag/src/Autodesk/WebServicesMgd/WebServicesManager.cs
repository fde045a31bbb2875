using System;

namespace Autodesk.WebServicesMgd
{
    /// <summary>
    /// Kinds of server the application's web services talk to.
    /// </summary>
    public enum ServerType
    {
        Production = 0,
        Staging = 1,
        Development = 2
    }

    /// <summary>
    /// The application's web-services settings: which server is used (from the environment
    /// variable PnPWebServicesServer, Production by default).
    /// </summary>
    public class WebServicesManager
    {
        private static readonly WebServicesManager s_instance = new WebServicesManager();

        private WebServicesManager()
        {
            ServerType server;
            string setting = Environment.GetEnvironmentVariable("PnPWebServicesServer");
            Server = !String.IsNullOrEmpty(setting) && Enum.TryParse(setting, true, out server) ? server : ServerType.Production;
        }

        public static WebServicesManager Instance
        {
            get { return s_instance; }
        }

        public ServerType Server { get; private set; }
    }
}
