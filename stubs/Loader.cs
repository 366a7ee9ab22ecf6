// Stand-in for the BepInEx mod loader, which can't be had here: the plugin attribute, the plugin's
// base class with its logger and config file, and the config entries. The config file lives in
// memory only; the host sets an entry by its key, as a configuration manager does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Only the name is kept, unlike BepInEx, whose attribute also keeps the GUID and the
        /// version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => Name = name;

        public string Name { get; }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; } = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;

        public ManualLogSource(string source) => this.source = source;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);

        void Log(string level, object data) => Console.WriteLine($"[{level}: {source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>Every bound entry, by its key.</summary>
        public Dictionary<string, ConfigEntryBase> Entries { get; } = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(defaultValue, configDescription.AcceptableValues);
            Entries[key] = entry;
            return entry;
        }
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The description text is dropped and only the range is kept, while BepInEx keeps both.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) =>
            AcceptableValues = acceptableValues;

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value) =>
            min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public abstract class ConfigEntryBase
    {
        public object DefaultValue { get; protected init; }
        public abstract object BoxedValue { get; set; }

        /// <summary>Sets the entry from text, such as "40" or "true".</summary>
        public void SetSerializedValue(string value) =>
            BoxedValue = Convert.ChangeType(value, DefaultValue.GetType(), CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly AcceptableValueBase acceptableValues;
        T value;

        internal ConfigEntry(T defaultValue, AcceptableValueBase acceptableValues)
        {
            DefaultValue = value = defaultValue;
            this.acceptableValues = acceptableValues;
        }

        public event EventHandler SettingChanged;

        /// <summary>Kept within the entry's range; a change raises SettingChanged.</summary>
        public T Value
        {
            get => value;
            set
            {
                var clamped = acceptableValues == null ? value : (T)acceptableValues.Clamp(value);
                if (Equals(clamped, this.value)) return;
                this.value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }
}
