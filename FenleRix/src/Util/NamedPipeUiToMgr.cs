/*
 * Sets up a named-pipe WCF service: a static shared instance holder, and a service class whose
 * single instance answers GetMessage calls from the client.
 */
using System;
using System.Linq;
using System.ServiceModel;

namespace FenleRix.Util
{
    #region SERVICE ENDPOINTS
    public class NamedPipeUiToMgr
    {
        // Singleton
        public static NamedPipeUiToMgr Instance = new NamedPipeUiToMgr();
    }
    #endregion

    #region SERVICE (EXECUTES CALLS FROM THE CLIENT)
    // InstanceContextMode.Single will create only one instance of the service
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class NamedPipeUiToMgrService : INamedPipeService
    {
        public bool GetMessage(string name)
        {
            ProcessMessage();
            // Returns true whatever name holds; name is not read here.
            return true;
        }

        private void ProcessMessage()
        {
        }
    }
    #endregion
}
