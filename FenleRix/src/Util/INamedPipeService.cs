/*
 * WCF service contract with one operation that receives a name string and answers with a bool.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel;

namespace FenleRix.Util
{
    [ServiceContract(Namespace = "http://NetNamedPipeBindingHost")]
    public interface INamedPipeService
    {
        [OperationContract]
        bool GetMessage(string name);
    }
}
