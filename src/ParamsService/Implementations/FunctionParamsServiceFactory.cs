namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System;
    using Microsoft.Practices.Unity;
    public class FunctionParamsServiceFactory
    {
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
