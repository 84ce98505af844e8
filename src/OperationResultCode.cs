/*
 * Numeric codes classifying an operation's outcome; zero means Unknown, one Success.
 */
namespace Carbon.Core.Pipeline
{
    public enum OperationResultCode
    {
        Unknown = 0,
        Success = 1,
        UnspecifiedError = 2,
        ArgumentError = 3,
        InternalError = 4,
        VCFailure = 5,
    }
}
