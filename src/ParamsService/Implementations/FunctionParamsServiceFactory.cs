/*
 * Registers the parameter services with a Unity container and picks one by the function id's
 * prefix.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System;
    using Bloomberg.ApiService;
    using Unity;
    public class FunctionParamsServiceFactory
    {
        public static void RegisterServices(IUnityContainer container)
        {
            container.RegisterType<IFunctionParamsService, FxFunctionParamsService>("FxapSchemaRequest");
            container.RegisterType<IFunctionParamsService, FxFunctionParamsService>("FxFunctionParamsService");
            container.RegisterType<IFunctionParamsService, DlibFunctionParamsService>("DlibFunctionParamsService");
            // Unnamed mappings used for property injection; under Unity's default lifetime each
            // resolve builds new instances, so data is shared only through BaseParamsService's
            // static cache.
            container.RegisterType<IBaseParamsService, BaseParamsService>();
            container.RegisterType<IApiService, BpipeApiService>();
        }

        /// <summary>
        /// Prefixes are compared upper-cased, and BFXIMPLIED is tested before BFX, which it also
        /// starts with; both resolve to FxFunctionParamsService under different names. Any other
        /// id, such as "BPRICE", goes to DlibFunctionParamsService.
        /// </summary>
        public static IFunctionParamsService Create(string functionId, IUnityContainer container)
        {
            if (functionId.ToUpper().StartsWith("BFXIMPLIED"))
            {
                return container.Resolve<IFunctionParamsService>("FxapSchemaRequest");
            }
            else if (functionId.ToUpper().StartsWith("BFX"))
            {
                return container.Resolve<IFunctionParamsService>("FxFunctionParamsService");
            }
            else
            {
                return container.Resolve<IFunctionParamsService>("DlibFunctionParamsService");
            }
        }
    }
}
