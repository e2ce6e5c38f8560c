/*
 * Defines settings enums for tilt-shift mode, sharing audience and report type, each with explicit
 * integer values.
 */
namespace Ralrazo.Models
{
    public enum TiltShiftState
    {
        Disabled = 0,
        Radial = 1,
        Linear = 2
    }

    public enum ShareMode
    {
        Followers = 0,
        Direct = 1
    }

    public enum RageShakeReportType
    {
        Bug = 0,
        Crash = 1,
        Suggestion = 2,
        ReportProblem = 3
    }
}
