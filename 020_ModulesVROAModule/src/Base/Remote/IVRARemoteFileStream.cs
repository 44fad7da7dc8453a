/*
 * Service contract that streams one named file to the caller.
 */
using System.IO;
using System.ServiceModel;

namespace Modules.VROAModule.Base.Remote
{
    [ServiceContract]
    public interface IVRARemoteFileStream
    {
        [OperationContract]
        Stream GetFile(string fileName);
    }
}
