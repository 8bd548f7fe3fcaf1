namespace Bloomberg.FunctionBuilder.ParamsService.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BlpServer;
    using Unity;
    using Xunit;

    public class ParamsServiceTests : IDisposable
    {
        private readonly Server _server = new Server(0);
        private readonly UnityContainer _container = new UnityContainer();

        public ParamsServiceTests()
        {
            FunctionParamsServiceFactory.RegisterServices(_container);
            // Points the services at the port this test's server picked.
            _container.RegisterInstance(new ApiServiceConfig { Port = _server.Port });
        }

        public void Dispose() => _server.Stop();

        /// <summary>
        /// Blocking on Result would wrap a failure in an AggregateException, so the failure tests
        /// await instead and get ApiServiceException unwrapped.
        /// </summary>
        private FunctionParameter[] Fetch(string functionId, string dealTypeOrObjectId = "") =>
            FunctionParamsServiceFactory.Create(functionId, _container).PromiseGetFunctionParameters(functionId, dealTypeOrObjectId).Result.ToArray();

        private static string Names(IEnumerable<FunctionParameter> parameters) => string.Join(" ", parameters.Select(p => p.Name));

        [Fact]
        public void CreatePicksTheServiceByFunctionId()
        {
            Assert.IsType<FxFunctionParamsService>(FunctionParamsServiceFactory.Create("BFXIMPLIEDVOL", _container));
            Assert.IsType<FxFunctionParamsService>(FunctionParamsServiceFactory.Create("bfxfwd", _container));
            Assert.IsType<DlibFunctionParamsService>(FunctionParamsServiceFactory.Create("BSTRUCTURE.STK", _container));
        }

        [Fact]
        public void FxParametersComeFromEveryMessageOfTheAnswer()
        {
            var parameters = Fetch("BFXFWD");

            Assert.Equal("SettleDate Pair Tenors Deliverable", Names(parameters));
            Assert.Equal(new[] { ParameterDataTypeEnum.Date, ParameterDataTypeEnum.String, ParameterDataTypeEnum.Int, ParameterDataTypeEnum.Bool }, parameters.Select(p => p.ParameterDataType));
            Assert.Equal(new[] { false, false, true, false }, parameters.Select(p => p.IsMultipleValue));
            Assert.Equal(new[] { "EURUSD", "USDJPY" }, parameters[1].Values.Select(v => v.Name));
            Assert.Equal(string.Empty, parameters[3].ShortDescription);
        }

        /// <summary>
        /// The same deal type gives all eight names under BDLIB but only three under
        /// BSTRUCTURE.STK, while a PRICE object id under BVIEW.STK gives two.
        /// </summary>
        [Theory]
        [InlineData("BDLIB", "IR.SWAP", "TradeDate Maturity CurveDate Npv DealId Leg[1].Notional Leg[1].Pv Leg[2].PayReceive")]
        [InlineData("BSTRUCTURE.STK", "IR.SWAP", "TradeDate Leg[1].Notional Leg[2].PayReceive")]
        [InlineData("BVIEW.STK", "PRICE IR.SWAP 1234", "Npv Leg[1].Pv")]
        public void DlibParametersAreFilteredByFunctionAndSource(string functionId, string dealTypeOrObjectId, string expected)
        {
            Assert.Equal(expected, Names(Fetch(functionId, dealTypeOrObjectId)));
        }

        [Fact]
        public async Task EachCallOnOneServiceReturnsOnlyItsOwnParameters()
        {
            var fx = FunctionParamsServiceFactory.Create("BFXFWD", _container);
            // Asking for another FX function first and then for BFXFWD twice shows that results
            // neither leak nor pile up between calls on one instance.
            Assert.Equal("Expiry", Names(await fx.PromiseGetFunctionParameters("BFXIMPLIEDVOL", string.Empty)));
            Assert.Equal("SettleDate Pair Tenors Deliverable", Names(await fx.PromiseGetFunctionParameters("BFXFWD", string.Empty)));
            Assert.Equal("SettleDate Pair Tenors Deliverable", Names(await fx.PromiseGetFunctionParameters("BFXFWD", string.Empty)));

            var dlib = FunctionParamsServiceFactory.Create("BSTRUCTURE.STK", _container);
            // The repeated DLIB call must give the same three names, not a doubled list.
            Assert.Equal("TradeDate Leg[1].Notional Leg[2].PayReceive", Names(await dlib.PromiseGetFunctionParameters("BSTRUCTURE.STK", "IR.SWAP")));
            Assert.Equal("TradeDate Leg[1].Notional Leg[2].PayReceive", Names(await dlib.PromiseGetFunctionParameters("BSTRUCTURE.STK", "IR.SWAP")));
        }

        [Theory]
        [InlineData("BFXUNKNOWN", "")]
        [InlineData("BDLIB", "FX.FWD")]
        public async Task FailureToReachTheServerReachesTheCaller(string functionId, string dealTypeOrObjectId)
        {
            _server.Stop();
            // Create runs after the server has stopped and must not throw, so the failure can only
            // come from PromiseGetFunctionParameters.
            var service = FunctionParamsServiceFactory.Create(functionId, _container);
            var failure = await Assert.ThrowsAsync<ApiServiceException>(() => service.PromiseGetFunctionParameters(functionId, dealTypeOrObjectId));
            Assert.Equal(ApiServiceExceptionReasonEnum.StartSessionFailed, failure.ApiServiceExceptionReason);
        }

        [Fact]
        public void RepeatedOperationIsAnsweredFromTheCache()
        {
            // Fetch builds a new service each time, so the second call, made with the server
            // stopped, can only succeed from a cache that outlives a single service instance.
            Assert.Equal("Strike", Names(Fetch("BFXOPT")));
            _server.Stop();
            Assert.Equal("Strike", Names(Fetch("BFXOPT")));
        }
    }
}
