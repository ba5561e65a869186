using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Clase que permite responder los mensajes SOAP de los servicios CORE en formato JSON
    /// </summary>
    public class InspectorMensajesAtributo : Attribute, IServiceBehavior
    {
        /// <summary>
        /// Inspector para que me conteste en formato JSON
        /// </summary>
        private InspectorMensajes inspector = new InspectorMensajes();

        /// <summary>
        /// No binding parameters are needed; the empty body only satisfies IServiceBehavior.
        /// </summary>
        public void AddBindingParameters(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
            return;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            // The one inspector instance is added to every endpoint of every channel dispatcher,
            // so all endpoints and concurrent calls share it and it must not keep per-call state.
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                    endpoint.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        /// <summary>
        /// Nothing is checked, so the host opens with any service description.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            return;
        }
    }
}
