using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Inspector que hace que el servicio conteste sus mensajes en formato JSON
    /// </summary>
    public class InspectorMensajes : IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // La respuesta todavía no se serializó: con el formato en JSON, webHttp la escribe en JSON
            WebOperationContext.Current.OutgoingResponse.Format = WebMessageFormat.Json;
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            return;
        }
    }
}
