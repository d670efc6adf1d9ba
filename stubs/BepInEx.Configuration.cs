// Stand-in for the BepInEx loader's settings (BepInEx.Configuration): a text file of [sections] and
// "key = value" lines, read when a setting is bound and written again whenever a value changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
    private readonly string path;
    private readonly Dictionary<string, Dictionary<string, string>> sections = new();

    internal ConfigFile(string path)
    {
        this.path = path;
        if (!File.Exists(path)) return;
        Dictionary<string, string> section = null;
        foreach (var line in File.ReadAllLines(path).Select(line => line.Trim()))
        {
            if (line.StartsWith('[') && line.EndsWith(']')) section = Section(line[1..^1]);
            else if (section != null && line.IndexOf('=') is var equals and > 0)
                section[line[..equals].Trim()] = line[(equals + 1)..].Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var values = Section(section);
        var entry = new ConfigEntry<T>(values.TryGetValue(key, out var saved)
            ? (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture) : defaultValue);
        void Store() => values[key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
        Store();
        entry.SettingChanged += (_, _) =>
        {
            Store();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, sections.SelectMany(pair =>
                pair.Value.Select(value => $"{value.Key} = {value.Value}").Prepend($"[{pair.Key}]").Append("")));
        };
        return entry;
    }

    private Dictionary<string, string> Section(string name)
        => sections.TryGetValue(name, out var section) ? section : sections[name] = new();
}

public sealed class ConfigEntry<T>
{
    private T value;
    internal ConfigEntry(T value) => this.value = value;
    public event EventHandler SettingChanged;

    public T Value
    {
        get => value;
        set
        {
            if (Equals(this.value, value)) return;
            this.value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
