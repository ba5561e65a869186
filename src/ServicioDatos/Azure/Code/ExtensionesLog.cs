using System;
using System.Collections;
using NLog;

namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Extensiones del logger de NLog
    /// </summary>
    public static class ExtensionesLog
    {
        /// <summary>
        /// Como Logger.LogException, con datos adicionales: cada clave de la tabla va como propiedad
        /// del evento.
        /// </summary>
        public static void LogException(this Logger logger, LogLevel nivel, string mensaje, Exception excepcion, Hashtable datos)
        {
            var evento = new LogEventInfo(nivel, logger.Name, mensaje) { Exception = excepcion };
            foreach (DictionaryEntry dato in datos)
                evento.Properties[dato.Key] = dato.Value;
            logger.Log(evento);
        }
    }
}
