/*
 * Test labels for PrintTestLabel, which passes the number straight to the backend; 0 is named
 * AllTestLabels.
 */
namespace ObroMex
{
    public enum TestLabel
    {
        AllTestLabels = 0,
        PrintConfiguration = 1,
        PrintQualityChess = 2,
        PrintQualityDiamond = 3,
        PrintQualityPitch = 4,
        PrintQualityPyramid = 5,
        PrintQualityRules = 6,
        PrintQualityBarcode = 7,
        ResidentFonts = 8,
        ResidentBarcodes = 9,
        PrintInformation = 10,
        SystemInformation = 11,
        HardwareInstalled = 12,
        HardwareRFID = 13,
        HardwareBluetooth = 14,
        HardwareWifi = 15,
        HardwareEthernet = 16,
        HardwareSerial = 17
    }
}
