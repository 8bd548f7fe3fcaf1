namespace Bloomberg.FunctionBuilder.ParamsService.Tests
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Bloomberg.ApiService;
    using BlpServer;
    using Xunit;

    public class ApiServiceTests : IDisposable
    {
        private readonly Server _server = new Server(0);

        public void Dispose() => _server.Stop();

        private BpipeApiService Connect(string serviceUri, bool partial = true) =>
            new BpipeApiService { Host = "localhost", Port = _server.Port, ServiceUri = serviceUri, DeliverPartialPayload = partial };

        [Theory]
        [InlineData(true, new[] { 1, 1 })]
        [InlineData(false, new[] { 2 })]
        public async Task AnswerComesInBatchesThenAnEmptyOne(bool partial, int[] batchSizes)
        {
            var apiService = Connect("//blp/ftkitsvc", partial);
            var task = apiService.GetResponseMessages("schemaRequest", req => req.GetElement("functionName").SetValue("BFXFWD"));
            foreach (int size in batchSizes)
            {
                var messages = (await task).ToList();
                Assert.Equal(size, messages.Count);
                Assert.Equal(2, messages[0].AsElement.GetElement("overrideSchema").NumValues);
                // AsyncState carries the ResponseState, so each call resumes reading the same
                // session.
                task = apiService.GetMoreResponseMessages(task.AsyncState);
            }
            // The final event has set Done, so one more call returns no messages.
            Assert.Empty(await task);
        }

        [Fact]
        public async Task FailsWithReasonWhenSessionOrServiceCannotBeHad()
        {
            var unknownService = await Assert.ThrowsAsync<ApiServiceException>(() => Connect("//blp/unknown").GetResponseMessages("schemaRequest", req => { }));
            Assert.Equal(ApiServiceExceptionReasonEnum.OpenServiceFailed, unknownService.ApiServiceExceptionReason);

            // With the listener stopped, the TCP connect fails and Session.Start returns false,
            // which gives StartSessionFailed.
            _server.Stop();
            var noServer = await Assert.ThrowsAsync<ApiServiceException>(() => Connect("//blp/ftkitsvc").GetResponseMessages("schemaRequest", req => { }));
            Assert.Equal(ApiServiceExceptionReasonEnum.StartSessionFailed, noServer.ApiServiceExceptionReason);
        }
    }
}
