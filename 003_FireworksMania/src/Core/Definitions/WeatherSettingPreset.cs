using System;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// Wind and fog values that override one weather type when set.
    /// </summary>
    [Serializable]
    public class WeatherSettingPreset
    {
        public Optional<float> WindSpeed;
        public Optional<float> WindTurbulence;
        public Optional<float> WindDirectionX;
        public Optional<float> WindDirectionY;
        public Optional<float> FogDensity1;
        public Optional<float> FogDensity2;
    }
}
