/*
 * Logs unhandled WCF service errors. Applied as an attribute on a service contract interface, the
 * class adds itself as an error handler on the channel dispatcher. WCF then calls ProvideFault and
 * HandleError for each unhandled exception. These log it through a trace-backed Npgsql logger,
 * Trace and Application Insights. CompositeType is a separate data contract with two serialized
 * properties.
 */
using Npgsql.Logging;
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections.Generic;

using EFExtensions;
using Microsoft.ApplicationInsights;

[AttributeUsage(AttributeTargets.Interface)]
public class ErrorPolicyBehaviorAttribute : Attribute, IContractBehavior, IErrorHandler
{
    #region Logs
    static readonly NpgsqlLogger logger = new TraceLogger(NpgsqlLogLevel.Error, true, false); // Necesario para loguear en la consola
    #endregion

    /// <summary>
    /// The fault message is never replaced, so the client gets whatever fault WCF built. If error
    /// is null, only the final TrackException call runs.
    /// </summary>
    public void ProvideFault(Exception error, MessageVersion version, ref System.ServiceModel.Channels.Message fault)
    {
        #region Loguear
        var TC = new TelemetryClient(); // Necesario para loguear en Azure

        if (error != null)
        {
            logger.Log(NpgsqlLogLevel.Error, -1, error.Message, error);
            Trace.WriteLine(string.Format("Error: {0}\n{1}", error != null ? error.Message : null, error));
            Message oMsg = System.ServiceModel.OperationContext.Current.RequestContext.RequestMessage;

            if (oMsg != null)
            {
                // The text form of the request message is sent to both logs so the failing request
                // can be matched with its error.
                string cuerpoPost = oMsg.ToString();

                logger.Log(NpgsqlLogLevel.Error, -1, "POST-body: " + cuerpoPost);
                TC.TrackTrace("POST-body", Microsoft.ApplicationInsights.DataContracts.SeverityLevel.Information, new Dictionary<string, string> { { "POST-body", cuerpoPost } });
            }
            else
            {
                TC.TrackTrace("POST-body", Microsoft.ApplicationInsights.DataContracts.SeverityLevel.Information, new Dictionary<string, string> { { "POST-body", "NO-HAY" } });
                TC.TrackException(error);
            }
        }

        TC.TrackException(error);
        #endregion
    }
    /// <summary>
    /// Logs the exception and then each InnerException in turn; a wrapper with one inner exception
    /// produces two log entries. Returning true tells WCF the error is handled.
    /// </summary>
    public bool HandleError(Exception error)
    {
        #region Loguear
        try
        {
            Exception tmpError = error;

            logger.Log(NpgsqlLogLevel.Error, -1, tmpError.Message, tmpError);
            while ((tmpError = tmpError.InnerException) != null)
            {
                logger.Log(NpgsqlLogLevel.Error, -1, tmpError.Message, tmpError);
            }
        }
        catch (Exception exc)
        {
            // A failure while logging goes to Trace instead of propagating out of the error
            // handler.
            Trace.TraceError(exc.ToString());
        }
        #endregion

        return true;
    }
    public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
    {
        // Registering here is what makes WCF call ProvideFault and HandleError for this contract's
        // endpoints.
        dispatchRuntime.ChannelDispatcher.ErrorHandlers.Add(this);
    }
    /// <summary>
    /// Left empty because this behavior only changes the service dispatch side.
    /// </summary>
    public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
    public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
    public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint) { }
}

[DataContract]
public class CompositeType
{
    bool boolValue = true;
    string stringValue = "Hello ";

    [DataMember]
    public bool BoolValue
    {
        get { return boolValue; }
        set { boolValue = value; }
    }

    [DataMember]
    public string StringValue
    {
        get { return stringValue; }
        set { stringValue = value; }
    }
}
