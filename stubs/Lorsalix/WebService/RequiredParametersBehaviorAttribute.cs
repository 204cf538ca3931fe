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
    [AttributeUsage(AttributeTargets.Interface)]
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
                if (description == null)
                {
                    continue;
                }

                var inspector = new RequiredParametersInspector(description);
                // Mono never calls parameter inspectors, but it has set the invoker by now: the
                // check then runs in front of the invoker.
                if (operation.Invoker != null)
                {
                    operation.Invoker = new RequiredParametersInvoker(operation.Invoker, inspector, operation.Name);
                }
                else
                {
                    operation.ParameterInspectors.Add(inspector);
                }
            }
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }

        private class RequiredParametersInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _Inner;
            private readonly RequiredParametersInspector _Inspector;
            private readonly string _OperationName;

            public RequiredParametersInvoker(IOperationInvoker inner, RequiredParametersInspector inspector, string operationName)
            {
                _Inner = inner;
                _Inspector = inspector;
                _OperationName = operationName;
            }

            public bool IsSynchronous
            {
                get { return _Inner.IsSynchronous; }
            }

            public object[] AllocateInputs()
            {
                return _Inner.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                _Inspector.BeforeCall(_OperationName, inputs);
                return _Inner.Invoke(instance, inputs, out outputs);
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                _Inspector.BeforeCall(_OperationName, inputs);
                return _Inner.InvokeBegin(instance, inputs, callback, state);
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                return _Inner.InvokeEnd(instance, out outputs, result);
            }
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
