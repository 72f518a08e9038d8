namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// The weather a host can pick; the order is the order of the weather dropdown.
    /// </summary>
    public enum WeatherPresetType
    {
        Clear,
        Cloudy,
        Foggy,
        Rainy,
        Snowy
    }
}
