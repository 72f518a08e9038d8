/*
 * Checks that the hosting player drives the Enviro sky. The constructor builds a scene and gives
 * Enviro five weather types named after the first five WeatherPresetType values. It adds the sky
 * and weather managers on networked objects plus a console, records each day/night change, and
 * then starts the host. The tests read the sky's clock, its night flag and its wind.
 */
using System.Collections.Generic;
using System.Linq;
using Enviro;
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using QFSW.QC;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Tools
{
    public class SkyTests : ToolsTest
    {
        private readonly EnviroTimeModule _time;
        private readonly EnviroSkyManager _sky;
        private readonly List<bool> _isDay = new List<bool>();

        public SkyTests()
        {
            Scene();
            _time = EnviroManager.instance.Time;
            // Type i gets wind speed i/10. Rainy is asserted below to give 0.3, so it is the
            // fourth type, index 3.
            EnviroManager.instance.Weather.Settings.weatherTypes = Enumerable.Range(0, 5)
                .Select(i => new EnviroWeatherType { name = ((WeatherPresetType)i).ToString(), environmentOverride = { windSpeed = i / 10f } }).ToList();
            _sky = Make<EnviroSkyManager>(Networked("EnviroSkyManager"));
            Make<WeatherManager>(Networked("WeatherManager"));
            Make<QuantumConsole>();
            // Each broadcast IsDay is appended, so the last entry is the latest change.
            Messenger.AddListener<MessengerEventDayNightChanged>(x => _isDay.Add(x.IsDay));
            StartHost();
        }

        [Fact]
        public void TheHostRunsTheSkyClockAsATwoHourDayUntilTheConsoleSetsTheTimeAndNightFalls()
        {
            Assert.True(_time.Settings.simulate);
            // 60 frames of 1 s each is one minute. In a two-hour day the 24-hour clock moves 0.2 h
            // per minute, from 12 to 12.2.
            EngineLoop.RunFrames(60, 1f);
            Assert.Equal(12.2f, _time.GetTimeOfDay(), 3);
            Assert.Equal(12.2f, DayNightTimeManager.Instance.State.TimeOfDay, 3); // the 30 s resync
            // Setting month 7 first lets the assert below show that the console command leaves the
            // date alone.
            _time.months = 7;

            QuantumConsole.Instance.InvokeCommand("SetTimeOfDay 21.5 0");

            // The console time must stick with simulation switched off, so the clock no longer
            // advances.
            Assert.Equal((21.5f, false, 7), (_time.GetTimeOfDay(), _time.Settings.simulate, _time.months));
            Assert.True(_sky.IsNight);
            Assert.False(_isDay.Last());
        }

        [Fact]
        public void TheHostsWeatherReachesTheSkyAndItsWind()
        {
            WeatherManager.Instance.Weather = WeatherPresetType.Rainy;

            Assert.Equal("Rainy", EnviroManager.instance.Weather.targetWeatherType.name);
            Assert.Equal(0.3f, _sky.Windspeed);
        }
    }
}
