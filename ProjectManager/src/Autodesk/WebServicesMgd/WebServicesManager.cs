namespace Autodesk.WebServicesMgd
{
    /// <summary>
    /// Kinds of server the application's web services talk to.
    /// </summary>
    public enum ServerType
    {
        Production = 0
    }

    /// <summary>
    /// The application's web-services settings: which server is used (Production).
    /// </summary>
    public class WebServicesManager
    {
        private static readonly WebServicesManager s_instance = new WebServicesManager();

        private WebServicesManager() { }

        public static WebServicesManager Instance
        {
            get { return s_instance; }
        }

        public ServerType Server { get; private set; }
    }
}
