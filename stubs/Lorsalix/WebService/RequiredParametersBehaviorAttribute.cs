// Stand-in for the maker's application library (Lorsalix.App): a web service contract behaviour.
namespace Lorsalix.App.WebService.Attributes
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// On a service contract: refuses every call of its operations in which a parameter is
    /// missing (null), with a fault that names the parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class RequiredParametersBehaviorAttribute : Attribute, IContractBehavior
    {
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            foreach (DispatchOperation operation in dispatchRuntime.Operations)
            {
                OperationDescription description = contractDescription.Operations.Find(operation.Name);
                if (description != null)
                {
                    operation.ParameterInspectors.Add(new RequiredParametersInspector(description));
                }
            }
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }

        private class RequiredParametersInspector : IParameterInspector
        {
            private readonly OperationDescription _Operation;

            public RequiredParametersInspector(OperationDescription operation)
            {
                _Operation = operation;
            }

            public object BeforeCall(string operationName, object[] inputs)
            {
                MessagePartDescriptionCollection parts = _Operation.Messages[0].Body.Parts;
                for (int i = 0; i < inputs.Length; i++)
                {
                    if (inputs[i] == null)
                    {
                        string name = i < parts.Count ? parts[i].Name : i.ToString();
                        throw new FaultException(string.Format("The parameter '{0}' of '{1}' is required.", name, operationName));
                    }
                }
                return null;
            }

            public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
            {
            }
        }
    }
}
