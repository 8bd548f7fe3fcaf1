/*
 * Takes a function name and an optional deal type or object id, builds the matching parameter
 * service from a Unity container, and prints every parameter it returns in full.
 */
namespace Bloomberg.FunctionBuilder.ParamsService.Example
{
    using System;
    using Unity;

    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                // With no argument the program prints its usage and exits with 1 before any
                // container or server work.
                Console.WriteLine("usage: dotnet run --project example -- FUNCTION [DEALTYPE_OR_OBJECTID]");
                return 1;
            }
            var container = new UnityContainer();
            FunctionParamsServiceFactory.RegisterServices(container);
            IFunctionParamsService service = FunctionParamsServiceFactory.Create(args[0], container);
            // Task.Result blocks until the answer arrives, and a failure surfaces wrapped in an
            // AggregateException.
            foreach (FunctionParameter parameter in service.PromiseGetFunctionParameters(args[0], args.Length > 1 ? args[1] : string.Empty).Result)
            {
                Console.WriteLine(parameter.ToFullString());
            }
            return 0;
        }
    }
}
