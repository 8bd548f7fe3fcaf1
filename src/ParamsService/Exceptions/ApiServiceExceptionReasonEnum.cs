/*
 * Reason codes for ApiServiceException; Unknown (0) applies when none is given.
 */
namespace Bloomberg.FunctionBuilder.ParamsService
{
  public enum ApiServiceExceptionReasonEnum
  {
    Unknown = 0,
    StartSessionFailed = 1,
    OpenServiceFailed = 2,
  }
}
