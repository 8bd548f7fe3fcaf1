/*
 * Sends one named request over a Blpapi session and collects the reply messages, either all at
 * once or in batches. GetResponseMessages starts the session, opens the service, lets the caller
 * fill in the request and sends it. It then hands a fresh ResponseState to
 * GetMoreResponseMessages, which reads events on a worker task. That state comes back as the
 * task's AsyncState and carries the session and a done flag between calls. Once a RESPONSE event
 * arrives, the session is stopped, and later calls with the same state return an empty list.
 */
namespace Bloomberg.ApiService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Bloomberg.FunctionBuilder.ParamsService;
    using Bloomberglp.Blpapi;

    /// <summary>
    /// Sends requests to the BpipeApi server and hands back its response messages
    /// </summary>
    public class BpipeApiService : IApiService
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string ServiceUri { get; set; }

        public bool DeliverPartialPayload { get; set; }

        /// <summary>
        /// Session start and service open run on the caller's thread, so their ApiServiceException
        /// is thrown by this call itself rather than by the returned task. Host, Port and
        /// ServiceUri must be set first.
        /// </summary>
        public Task<IEnumerable<Message>> GetResponseMessages(string requestName, Action<Request> requestInitializer)
        {
            var session = new Session(new SessionOptions { ServerHost = Host, ServerPort = Port });
            if (!session.Start())
            {
                throw new ApiServiceException(ApiServiceExceptionReasonEnum.StartSessionFailed, $"Cannot start a session on {Host}:{Port}");
            }
            if (!session.OpenService(ServiceUri))
            {
                // The session is already running here, so it is stopped before throwing.
                session.Stop();
                throw new ApiServiceException(ApiServiceExceptionReasonEnum.OpenServiceFailed, $"Cannot open service {ServiceUri}");
            }
            Request request = session.GetService(ServiceUri).CreateRequest(requestName);
            // The initializer sets request fields such as the function name; nothing it sets is
            // checked here.
            requestInitializer(request);
            session.SendRequest(request);
            return GetMoreResponseMessages(new ResponseState { Session = session });
        }

        public Task<IEnumerable<Message>> GetMoreResponseMessages(object state)
        {
            // Passing the state as the StartNew argument makes it the task's AsyncState. For
            // example, with partial delivery and a reply of one partial then one final event, the
            // first call returns the partial event's messages, the second returns the final
            // event's, and a third returns an empty list.
            return Task.Factory.StartNew(s =>
            {
                var response = (ResponseState)s;
                var messages = new List<Message>();
                while (!response.Done)
                {
                    Event evt = response.Session.NextEvent();
                    messages.AddRange(evt);
                    if (evt.Type == Event.EventType.RESPONSE)
                    {
                        response.Done = true;
                        response.Session.Stop();
                    }
                    else if (DeliverPartialPayload)
                    {
                        // Returning after the first non-final event leaves Done false, so the next
                        // call with this state keeps reading the same session.
                        break;
                    }
                }
                return messages.AsEnumerable();
            }, state);
        }

        /// <summary>
        /// Calls sharing one state should run one after another, because each one reads the next
        /// events of the same session.
        /// </summary>
        private class ResponseState
        {
            public Session Session { get; set; }

            public bool Done { get; set; }
        }
    }
}
