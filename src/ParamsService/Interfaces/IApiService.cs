/*
 * A service that sends a request and returns reply messages, possibly in batches. Its settings are
 * set-only, so callers configure an instance but can't read settings back through it.
 */
namespace Bloomberg.ApiService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Bloomberglp.Blpapi;

    public interface IApiService
    {
        string Host { set; }

        int Port { set; }

        string ServiceUri { set; }

        bool DeliverPartialPayload { set; }

        Task<IEnumerable<Message>> GetResponseMessages(string requestName, Action<Request> requestInitializer);

        Task<IEnumerable<Message>> GetMoreResponseMessages(object state);
    }
}
