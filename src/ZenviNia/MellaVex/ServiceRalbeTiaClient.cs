namespace ZenviNia.MellaVex
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceRalbeTiaClient : System.ServiceModel.ClientBase<IServiceRalbeTia>, IServiceRalbeTia
    {
        public ServiceRalbeTiaClient()
        {
        }

        public ServiceRalbeTiaClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public ServiceRalbeTiaClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceRalbeTiaClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceRalbeTiaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public string LicenseRequest(string client, string xmlString, string appName, string userName)
        {
            return base.Channel.LicenseRequest(client, xmlString, appName, userName);
        }
    }
}
