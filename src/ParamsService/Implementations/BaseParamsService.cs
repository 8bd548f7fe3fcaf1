/*
 * Fetches schema response messages through the injected IApiService and replays them to a caller's
 * handler, keeping the last completed result in a static cache shared by every instance.
 * PromiseFunctionParameters pushes ApiServiceConfig into the API service, then either replays the
 * cached messages synchronously, when the operation matches the cached one, or starts a task that
 * fetches batches through ChainPromise until an empty batch arrives. At that point the collected
 * messages become the new cache. CollectParameters is a static helper that handlers use to turn a
 * parameter array element into FunctionParameter objects.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Bloomberg.ApiService;
    using Bloomberglp.Blpapi;
    using Unity;

    public class BaseParamsService : IBaseParamsService
    {
        /// <summary>
        /// Set by Unity property injection after construction and null until then, so an instance
        /// built by hand needs it set before PromiseFunctionParameters is called.
        /// </summary>
        [Dependency]
        public IApiService ApiService { get; set; }

        /// <summary>
        /// Messages gathered by the current fetch; handed to the static cache by reference once the
        /// chain ends.
        /// </summary>
        private List<Message> _msgs = new List<Message>();
        /// <summary>
        /// The lock, _msgsCache and _operationCache are static, so every instance shares one cache;
        /// _operationCache names the operation whose messages _msgsCache holds.
        /// </summary>
        private static object _syncObject = new object();
        private static List<Message> _msgsCache = new List<Message>();
        private static string _operationCache;
        private string _operation;

        public BaseParamsService()
        {
            ApiServiceConfig = new ApiServiceConfig();
        }

        /// <summary>
        /// Runs on every request, so a ServiceUri set after construction, as the function services
        /// do on injection, still takes effect.
        /// </summary>
        private void ConfigureApiService(ApiServiceConfig conf)
        {
            ApiService.Host = conf.Host;
            ApiService.Port = conf.Port;
            ApiService.ServiceUri = conf.ServiceName;
            ApiService.DeliverPartialPayload = true;
        }

        public BaseParamsService(ApiServiceConfig conf)
        {
            ApiServiceConfig = conf;
        }

        public string ServiceUri
        {
            set
            {
                ApiServiceConfig.ServiceName = value;
            }
        }

        public ApiServiceConfig ApiServiceConfig
        {
            get;
            set;
        }

        /// <summary>
        /// operation must not be null, since Equals is called on it, and matching against the cache
        /// ignores case. On a hit the handler runs on the calling thread before this returns, and
        /// the returned task does nothing. Otherwise messages reach the handler on pool threads,
        /// and the task completes only after the whole chain ends, because each continuation is
        /// attached to its parent. If the last fetch for the same operation returned no messages,
        /// neither branch runs and the handler is never called.
        /// </summary>
        public Task PromiseFunctionParameters(string request, string operation, Action<Request> requestInitializer, ResponseMessageHandler responseHandler)
        {
            ConfigureApiService(ApiServiceConfig);

            var rval = Task.Factory.StartNew(() =>
            {
                if (!operation.Equals(_operationCache, StringComparison.InvariantCultureIgnoreCase))
                {
                    _msgs = new List<Message>();
                    var task = ApiService.GetResponseMessages(request, requestInitializer);
                    ChainPromise(task, responseHandler);
                }
            });
            // Read when the chain finishes, to tag the cache with this operation.
            _operation = operation;
            if (_msgsCache.Count > 0 && operation.Equals(_operationCache, StringComparison.InvariantCultureIgnoreCase))
            {
                ReadfromCache(responseHandler);
            }
            return rval;
        }

        /// <summary>
        /// Appends one FunctionParameter for each element that passes filter (null keeps all),
        /// naming it prefix plus the element's name. Selection items become Values with Name and
        /// Description both set to the item's value; without a selection Values stays null.
        /// </summary>
        public static void CollectParameters(List<FunctionParameter> FunctionParameters, Element parameters, Predicate<Element> filter = null, string prefix = "")
        {
            for (int i = 0, numValues = parameters.NumValues; i < numValues; i++)
            {
                List<FunctionParameterValue> fpValues = null;

                Element param = parameters.GetValueAsElement(i);

                if (filter == null || filter(param))
                {
                    string name = prefix + param.GetElementAsString("name");
                    string desc = param.GetElementAsString("description");
                    string mode = param.GetElementAsString("mode");

                    Element value = param.GetElement("value");
                    string type = value.GetElementAsString("type");
                    Element valueInfo = value.GetElement("valueInfo");

                    if (valueInfo.HasElement("selection"))
                    {
                        Element selection = valueInfo.GetElement("selection");
                        Element items = selection.GetElement("items");
                        if (items.IsArray && items.NumValues > 0)
                        {
                            fpValues = new List<FunctionParameterValue>(items.NumValues);

                            for (int j = 0; j < items.NumValues; j++)
                            {
                                var itemValue = items.GetValueAsElement(j).GetElementAsString("value");
                                fpValues.Add(new FunctionParameterValue { Name = itemValue, Description = itemValue });
                            }
                        }
                    }

                    // The type is matched by case-insensitive substring and later checks win:
                    // "INT_ARRAY" gives IsMultipleValue true and Int, while a null or unmatched
                    // type gives String.
                    var isMulti = false;
                    ParameterDataTypeEnum dataType = ParameterDataTypeEnum.String;
                    if (type != null)
                    {
                        isMulti = type.IndexOf("ARRAY", 0, StringComparison.InvariantCultureIgnoreCase) >= 0;

                        if (type.IndexOf("DATE", 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            dataType = ParameterDataTypeEnum.Date;
                        }
                        if (type.IndexOf("BOOL", 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            dataType = ParameterDataTypeEnum.Bool;
                        }
                        if (type.IndexOf("INT", 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            dataType = ParameterDataTypeEnum.Int;
                        }
                    }

                    // A null description becomes an empty string, which FunctionParameter.ToString
                    // needs.
                    FunctionParameters.Add(new FunctionParameter { Name = name, ShortDescription = desc ?? string.Empty, IsMultipleValue = isMulti, ParameterDataType = dataType, Values = fpValues != null ? fpValues.ToArray() : null });
                }
            }
        }

        /// <summary>
        /// Called when the chain reaches an empty batch; the list itself becomes the cache, and the
        /// next fetch gives _msgs a new list rather than clearing this one.
        /// </summary>
        private void WriteToCache()
        {
            lock (_syncObject)
            {
                _msgsCache = _msgs;
                _operationCache = _operation;
            }
        }

        private void ReadfromCache(ResponseMessageHandler handler)
        {
            lock (_syncObject)
            {
                ProcessResponseMessage(_msgsCache, handler);
            }
        }

        /// <summary>
        /// Recurses once per non-empty batch: the messages are stored under the lock and passed to
        /// the handler, then the next batch is requested with the AsyncState of the task passed in.
        /// An empty batch ends the chain and publishes the cache. A failed fetch throws from
        /// t.Result, which faults the parent task.
        /// </summary>
        private void ChainPromise(Task<IEnumerable<Message>> task, ResponseMessageHandler handler)
        {
            task.ContinueWith(t =>
            {
                if (t.Result.Count() == 0)
                {
                    WriteToCache();
                    return;
                }
                lock (_syncObject)
                {
                    _msgs.AddRange(t.Result);
                }
                ProcessResponseMessage(t.Result, handler);
                Task<IEnumerable<Message>> nextTask = ApiService.GetMoreResponseMessages(task.AsyncState);
                ChainPromise(nextTask, handler);
            }, TaskContinuationOptions.AttachedToParent);
        }

        private void ProcessResponseMessage(IEnumerable<Message> messages, ResponseMessageHandler msgHandler)
        {
            foreach (var msg in messages)
            {
                msgHandler(msg);
            }
        }
    }
}
