namespace ZenviNia.MellaVex
{
    /// <summary>
    /// The licence server's service contract, as ServiceRalbeTiaClient calls it. The server
    /// stand-in (stubs/LicenseServer) compiles this same file.
    /// </summary>
    [System.ServiceModel.ServiceContract]
    public interface IServiceRalbeTia
    {
        [System.ServiceModel.OperationContract]
        string LicenseRequest(string client, string xmlString, string appName, string userName);
    }
}
