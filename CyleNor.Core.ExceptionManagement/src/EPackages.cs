using System;

namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Enum of package id's. 
    /// 
    /// This is a pure enum list of id's. Mapping package id --> exceptions is as usual a 
    /// task of the exception maanger.
    /// <seealso cref="CExceptionManager"/>
    /// </summary>
    public enum EPackages : uint
    {
        AsyncSubsystem = 10000,
        ExceptionManagement = 10100,
        Communication = 10200,
        CommandInterface = 10300,
        SystemInterface = 10400,
        GeoMath = 10500,
        Configuration = 10600,
        ScanEngine = 10700,
        GeoModel = 10800,
        RoomScanEngine = 10900,
        Application = 11000,
        EventInterface = 11100,
        PointFinder = 11200,
        Platform = 11300,
        ImportExport = 11400,
        GsiInterface = 11500,
        SimSensorInterface = 15000
    }
}
