/*
 * Builds the parameter list for FX functions by sending a schema request whose functionName is the
 * function id and collecting every parameter under each response's overrideSchema. On injection
 * the base service is pointed at the FX service name. The function id doubles as the cache key, so
 * a request for the same function as the last completed one is answered from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bloomberglp.Blpapi;
using Unity;

namespace Bloomberg.FunctionBuilder.ParamsService
{
    public class FxFunctionParamsService : IFunctionParamsService
    {
        private IBaseParamsService _paramsService;

        public FxFunctionParamsService()
        {
        }

        [Dependency]
        public IBaseParamsService BaseParamsService
        {
            set
            {
                _paramsService = value;
                _paramsService.ServiceUri = "//blp/ftkitsvc";
            }
        }

        public Task<IEnumerable<FunctionParameter>> PromiseGetFunctionParameters
            (string functionId, string preceedingParameterValue = null)
        {
            // Never assigned, so no parameter is filtered out.
            Predicate<Element> filter = null;
            var functionParameters = new List<FunctionParameter>();

            ResponseMessageHandler action = msg =>
            {
                Element overrideSchema = msg.AsElement.GetElement("overrideSchema");
                Bloomberg.FunctionBuilder.ParamsService.BaseParamsService.CollectParameters(functionParameters, overrideSchema, filter);
            };

            return _paramsService.PromiseFunctionParameters("schemaRequest", functionId, req => req.GetElement("functionName").SetValue(functionId), action)
                .ContinueWith(t =>
                {
                    // Rethrows any fetch failure before the collected list is returned.
                    t.GetAwaiter().GetResult();
                    return functionParameters.AsEnumerable();
                });
        }

    }

}
