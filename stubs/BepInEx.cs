// Stand-in for the BepInEx loader's plug-in API (BepInEx): the plug-in's metadata, log and config file.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version)
    {
        GUID = guid;
        Name = name;
        Version = new Version(version);
    }

    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }
}

public sealed class PluginInfo
{
    internal PluginInfo(BepInPlugin metadata) => Metadata = metadata;
    public BepInPlugin Metadata { get; }
}

public static class Paths
{
    public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}

public sealed class ManualLogSource
{
    private readonly string source;
    internal ManualLogSource(string source) => this.source = source;
    public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var metadata = GetType().GetCustomAttribute<BepInPlugin>();
        Info = new PluginInfo(metadata);
        Logger = new ManualLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
    }

    public PluginInfo Info { get; }
    protected ManualLogSource Logger { get; }
    public ConfigFile Config { get; }
}
