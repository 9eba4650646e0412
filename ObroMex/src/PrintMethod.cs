/*
 * Print methods; each numeric value goes to idlSetPrintMethod as is.
 */
namespace ObroMex
{
    public enum PrintMethod
    {
        DirectThermal = 1,
        ThermalTransfer = 2
    }
}
