/*
 * Contract for fetching schema responses from a settable service and passing each returned message
 * to a handler delegate.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System;
    using System.Threading.Tasks;
    using Bloomberglp.Blpapi;

    public delegate void ResponseMessageHandler(Message msg);
    public interface IBaseParamsService
    {
        string ServiceUri { set; }

        Task PromiseFunctionParameters(string request, string operation, Action<Request> requestInitializer, ResponseMessageHandler responseHandler);

    }
}
