/*
 * Media detection modes; each numeric value is passed to the backend unchanged.
 */
namespace ObroMex
{
    public enum DetectionMode
    {
        LabelWithGaps = 1,
        TicketWithMarks = 2,
        TicketWithGaps = 3,
        FixedLengthStrip = 4,
        VariableLengthStrip = 5
    }
}
