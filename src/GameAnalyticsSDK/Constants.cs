/*
 * Enumerations passed to the GameAnalytics SDK for gender, error severity, resource flow direction
 * and progression status, each numbered from one.
 */
namespace GameAnalyticsSDK
{
    public enum GAGender
    {
        Male = 1,
        Female = 2,
    }

    public enum GAErrorSeverity
    {
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }

    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2,
    }

    public enum GAProgressionStatus
    {
        Start = 1,
        Complete = 2,
        Fail = 3,
    }
}
