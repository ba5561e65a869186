using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace ServicioDatos.Azure
{
    /// <summary>
    /// Hace que la operación serialice con un DataContractSerializer que preserva las referencias,
    /// así los grafos de entidades con ciclos (padre e hijos que se apuntan) se serializan
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ReferencePreservingDataContractFormatAttribute : Attribute, IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            IOperationBehavior comportamiento = new ReferencePreservingDataContractSerializerOperationBehavior(description);
            comportamiento.ApplyClientBehavior(description, proxy);
        }

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            // El formateador de la operación se arma con los serializadores que preservan las referencias
            IOperationBehavior comportamiento = new ReferencePreservingDataContractSerializerOperationBehavior(description);
            comportamiento.ApplyDispatchBehavior(description, dispatch);
        }

        public void Validate(OperationDescription description)
        {
        }
    }

    /// <summary>
    /// Comportamiento de serialización de la operación cuyos serializadores preservan las referencias
    /// </summary>
    public class ReferencePreservingDataContractSerializerOperationBehavior : DataContractSerializerOperationBehavior
    {
        public ReferencePreservingDataContractSerializerOperationBehavior(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes, MaxItemsInObjectGraph, IgnoreExtensionDataObject, true, DataContractSurrogate);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes, MaxItemsInObjectGraph, IgnoreExtensionDataObject, true, DataContractSurrogate);
        }
    }
}
