/*
 * Numeric GSI word indices; GetWordIndexValue accepts only these members, so a gap such as 72
 * makes the whole line fail.
 */
namespace CyleNor.Gsi.CommandInterface
{
    public enum EGsiWordIndex : int
    {
        PointNumber = 11,
        SerialNumber = 12,
        InstrumentType = 13,
        HorizontalAngle = 21,
        VerticalAngle = 22,
        SlopeDistance = 31,
        HorizontalDistance = 32,
        HeightDifference = 33,
        LaserpointerAndViewfinder = 36,
        AngleUnit = 40,
        DistanceUnit = 41,
        /// <summary>
        /// 70 and 71 are the only indices SET handles internally, while CONF also handles 73 and
        /// 137.
        /// </summary>
        Rs232Baudate = 70,
        Rs232Parity = 71,
        Terminator = 73,
        DataRecordingDevice = 76,
        TargetEasting = 81,
        TargetNorthing = 82,
        TargetElevation = 83,
        StationEasting = 84,
        StationNorthing = 85,
        StationElevation = 86,
        ReflectorHeight = 87,
        InstrumentHeight = 88,
        SensorBatteryLevel = 90,
        Rs232RecordingLength = 137,
        ValidityOfMeasuredDistance = 160,
        DetectCurrentFace = 170,
        Compensator = 173,
        CompensatorStatus = 174,
        SwVersionApplication = 590
    }
}
