namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// The kind of network the device is on. Wifi and NotSynced are the names the services use for
    /// WiFi and Unavailable.
    /// </summary>
    public enum ConnectivityType
    {
        Unknown,
        Unavailable,
        WiFi,
        Cell_2G,
        Cell_3G,
        Cell_4G,
        Cell_5G,
        Wifi = WiFi,
        NotSynced = Unavailable
    }
}
