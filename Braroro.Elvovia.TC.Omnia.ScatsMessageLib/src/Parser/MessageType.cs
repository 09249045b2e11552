namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Type byte of a frame. Server defined message types use 151 to 250, so these stay below
    /// them; 0 is left unused.
    /// </summary>
    public enum MessageType
    {
        UserLogOn = 1,
        LicenceValidation = 2,
        RegisterServer = 3,
        DateTime = 4,
        WatchDog = 5,
        Error = 6,
        RegionDetails = 7,
        ExtendedRegionDetails = 8,
        ControllerDetails = 9,
        ExtendedControllerDetails = 10,
        DatabaseQuery = 11,
        SiteGraphics = 12,
        SiteStatus = 13,
        SubsystemStatus = 14,
        DetectorCount = 15,
        Congestion = 16,
        StrategicMonitor = 17,
        RampMetering = 18,
        Antts = 19,
        Dwell = 20,
        LocksAndTrims = 21,
        GreenWindow = 22,
        RoutePreEmption = 23,
        ActionList = 24,
        IncidentPlan = 25,
        Alarm = 26,
        EventLog = 27,
        File = 28
    }
}
