/*
 * Asynchronously yields the parameter list for one function id.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IFunctionParamsService
    {
        Task<IEnumerable<FunctionParameter>> PromiseGetFunctionParameters(string functionId, string dealType);
    }
}
