/*
 * Data type inferred for a parameter; String when no match.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
  public enum ParameterDataTypeEnum
  {
    String,
    Date,
    Bool,
    Int
  }
}
