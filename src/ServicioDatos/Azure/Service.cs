using System.ServiceModel;
using System.ServiceModel.Activation;
using Microsoft.ApplicationInsights;
using ServicioDatos.Azure.Code;

namespace ServicioDatos.Azure
{
    // NOTA: puede usar el comando "Rename" del menú "Refactorizar" para cambiar el nombre de clase "Service" en el código, en svc y en el archivo de configuración.
    // NOTE: para iniciar el Cliente de prueba WCF para probar este servicio, seleccione Service.svc o Service.svc.cs en el Explorador de soluciones e inicie la depuración.
    public partial class Service : IService
    {
    }
}
