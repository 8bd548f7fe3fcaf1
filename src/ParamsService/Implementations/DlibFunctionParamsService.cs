/*
 * Builds the parameter list for deal-structure functions from a schema response, optionally
 * narrowed by a filter chosen from the function id and the source part of the deal type or object
 * id. The request's tail is set to the deal type taken from that id, and the full id serves as the
 * cache key in the base service. The handler collects the top-level parameters and each leg's
 * parameters into one list, which the returned task yields once the base task completes.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Bloomberglp.Blpapi;
    using Unity;

    public class DlibFunctionParamsService : IFunctionParamsService
    {
        private IBaseParamsService _paramsService = null;
        /// <summary>
        /// Keyed by the upper-cased plain concatenation of functionId and the source function, with
        /// no separator added; an unmatched key leaves the filter null and keeps every parameter.
        /// </summary>
        private Dictionary<string, Predicate<Element>> _filterByFunction = new Dictionary<string, Predicate<Element>>
        {
            { "BSTRUCTURE.STK", elm => { return elm.GetElementAsString("category") == "Contract" && elm.GetElementAsString("mode").Contains("INPUT"); } },
            { "BPRICE.STK", elm => { return elm.GetElementAsString("category") == "Valuation" && elm.GetElementAsString("mode").Contains("INPUT"); } },
            { "BSAVE.STK", elm => { return elm.GetElementAsString("category") == "Save"; } },
            { "BVIEW.STK", elm => { return elm.GetElementAsString("category") == "Contract" && elm.GetElementAsString("mode").Contains("OUTPUT"); } },
            { "BVIEW.STKPRICE", elm => { return elm.GetElementAsString("category") == "Valuation" && elm.GetElementAsString("mode").Contains("OUTPUT"); } },
            { "BVIEW.STKSAVE" , elm => { return elm.GetElementAsString("category") == "Save" && elm.GetElementAsString("mode").Contains("OUTPUT"); } }
        };

        public DlibFunctionParamsService()
        {
        }

        /// <summary>
        /// Overwrites the service name in the shared base service's config; it applies on that
        /// service's next request.
        /// </summary>
        [Dependency]
        public IBaseParamsService BaseParamsService
        {
            set
            {
                _paramsService = value;
                _paramsService.ServiceUri = "//blp/dlibxp2";
            }
        }

        public Task<IEnumerable<FunctionParameter>> PromiseGetFunctionParameters
            (string functionId, string dealTypeOrObjectId)
        {
            Predicate<Element> filter = null;
            var functionParameters = new List<FunctionParameter>();
            string sourceFunction = ExtractSourceFunctionFromObjectId(dealTypeOrObjectId);
            _filterByFunction.TryGetValue((functionId + sourceFunction).ToUpper(), out filter);

            ResponseMessageHandler action = msg =>
            {
                Element dealStructure = msg.AsElement.GetElement("dealStructure");
                Element parameters = dealStructure.GetElement("param");

                // Fully qualified because the BaseParamsService property hides the class name
                // inside this class.
                Bloomberg.FunctionBuilder.ParamsService.BaseParamsService.CollectParameters(functionParameters, parameters, filter);

                Element legs = dealStructure.GetElement("leg");
                for (int i = 0; i < legs.NumValues; i++)
                {
                    Element legField = legs.GetValueAsElement(i);
                    Element legParams = legField.GetElement("param");
                    // Leg numbers are 1-based, so the first leg's fields are prefixed "Leg[1].".
                    string legPrefix = string.Format("Leg[{0}].", i + 1);
                    Bloomberg.FunctionBuilder.ParamsService.BaseParamsService.CollectParameters(functionParameters, legParams, filter, legPrefix);
                }
            };

            return _paramsService.PromiseFunctionParameters("schemaRequest", dealTypeOrObjectId, req => req.GetElement("tail").SetValue(ExtractDealTypeFromObjectId(dealTypeOrObjectId)), action)
                .ContinueWith(t =>
                {
                    // Rethrows any fetch failure; otherwise the list is complete, because the base
                    // task waits for the whole message chain.
                    t.GetAwaiter().GetResult();
                    return functionParameters.AsEnumerable();
                });
        }

        /// <summary>
        /// Splits on single spaces: "A B C" yields "B", while "A B" or "A" yields "A".
        /// </summary>
        private string ExtractDealTypeFromObjectId(string objectId)
        {
            var items = objectId.Split(new char[] { ' ' });
            if (items.Length == 3)
            {
                return items[1];
            }
            else
            {
                return items.FirstOrDefault();
            }
        }

        /// <summary>
        /// Only a three-part id has a source function, its first part; any other id yields an empty
        /// string.
        /// </summary>
        private string ExtractSourceFunctionFromObjectId(string objectId)
        {
            var items = objectId.Split(new char[] { ' ' });
            return (items.Length == 3) ? items[0] : string.Empty;
        }

    }
}
