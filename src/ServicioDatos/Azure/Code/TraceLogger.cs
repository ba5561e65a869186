using Npgsql.Logging;
using System;
using System.Diagnostics;

/// <summary>
/// Logger de Npgsql que escribe en System.Diagnostics.Trace los mensajes desde un nivel mínimo
/// </summary>
public class TraceLogger : NpgsqlLogger
{
    readonly NpgsqlLogLevel minLevel;
    readonly bool printLevel;
    readonly bool printConnectorId;

    public TraceLogger(NpgsqlLogLevel minLevel, bool printLevel, bool printConnectorId)
    {
        this.minLevel = minLevel;
        this.printLevel = printLevel;
        this.printConnectorId = printConnectorId;
    }

    public override bool IsEnabled(NpgsqlLogLevel level)
    {
        return level >= minLevel;
    }

    public override void Log(NpgsqlLogLevel level, int connectorId, string msg, Exception exception = null)
    {
        if (!IsEnabled(level))
            return;

        // Por ejemplo: "ERROR [12] mensaje", con la excepción en las líneas siguientes
        var texto = (printLevel ? level.ToString().ToUpperInvariant() + " " : "") + (printConnectorId && connectorId != 0 ? "[" + connectorId + "] " : "") + msg;
        if (exception != null)
            texto += Environment.NewLine + exception;
        Trace.WriteLine(texto);
    }
}
