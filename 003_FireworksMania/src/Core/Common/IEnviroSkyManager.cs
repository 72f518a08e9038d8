/*
 * Exposes whether it is night, and a wind speed that can be read and set.
 */
namespace FireworksMania.Core.Common
{
    public interface IEnviroSkyManager
    {
        bool IsNight { get; }
        float Windspeed { get; set; }
    }
}
