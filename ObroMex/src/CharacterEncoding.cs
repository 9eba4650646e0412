/*
 * Numeric codes for the two ISO 8859 character sets a Text can hold.
 */
namespace ObroMex
{
    public enum CharacterEncoding
    {
        ISO_8859_1 = 1,
        ISO_8859_2 = 2
    }
}
