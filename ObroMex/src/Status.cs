/*
 * Result codes cast from backend integer returns; unlisted codes stay unnamed enum values.
 */
namespace ObroMex
{
    public enum Status
    {
        GeneralError = -1,
        NoError = 0,
        LssTooHigh = 1,
        LssTooLow = 2,
        NoRfidTagFound = 3,
        HeadLifted = 4,
        OutOfRibbon = 5,
        OutOfPaper = 6,
        LabelNotFound = 7,
        TestfeedNotDone = 8
    }
}
