using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Mono ignora el ServiceKnownType de una operacion sincrona: este serializador
    // le pasa los KnownTypes de la propia operacion (p. ej. object[] dentro de un object).
    public class TiposConocidosBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription mOperacion;

        public TiposConocidosBehavior(OperationDescription pOperacion) : base(pOperacion)
        {
            mOperacion = pOperacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, String name, String ns, IList<Type> knownTypes)
        {
            // Union keeps the known types passed in, adds the operation's own, and passes a type
            // found in both only once.
            return new DataContractSerializer(type, name, ns, knownTypes.Union(mOperacion.KnownTypes));
        }

        // Reemplaza el DataContractSerializerOperationBehavior de cada operacion del endpoint.
        public static void Aplicar(ServiceEndpoint pEndpoint)
        {
            foreach (OperationDescription mOperacion in pEndpoint.Contract.Operations)
            {
                // The default behavior is removed first so that only this one creates the
                // serializer for the operation.
                mOperacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                mOperacion.Behaviors.Add(new TiposConocidosBehavior(mOperacion));
            }
        }
    }
}
