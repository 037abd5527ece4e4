/*
 * Holds an extension's settings along with the JSON file they come from. LoadFromFile reads either
 * a whole serialized instance or, in custom mode, the raw text into ConfigString; GetConfig parses
 * ConfigString into a typed object and caches it, and SaveConfig replaces that cache and writes
 * the file. File reads and writes run inside a MELDADEXGlobalLocker created for the path.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Models;
using System.IO;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashExtensionConfiguration : MELDADEXComponentConfig
{

    [JsonProperty]
    public bool Enable { get; set; } = true;

    /// <summary>
    /// Cache filled by GetConfig or SaveConfig and cleared whenever ConfigString changes.
    /// </summary>
    object? config;

    string? configString;


    public MELDADEXFlashExtensionConfiguration()
    {

    }

    /// <summary>
    /// Not marked for JSON, so neither this nor UseCustomConfig is stored in the file; LoadFromFile
    /// sets them.
    /// </summary>
    public string FilePath { get; private set; }

    public bool UseCustomConfig { get; set; } = false;


    [JsonProperty]
    public string? ConfigString
    {
        get => configString; set
        {
            if (configString != value)
            {
                configString = value;
                config = null;
            }
        }
    }


    public static MELDADEXFlashExtensionConfiguration LoadFromFile(string filePath)
        => LoadFromFile(filePath, false);


    public static MELDADEXFlashExtensionConfiguration LoadFromFile(string filePath, bool useCustomConfig)
    {
        // A missing file yields an empty instance that keeps the path, so SaveConfig can later
        // create the file.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            return new() { UseCustomConfig = useCustomConfig, FilePath = filePath };

        using (new MELDADEXGlobalLocker(filePath))
        {
            try
            {
                string fileContent = File.ReadAllText(filePath);
                if (useCustomConfig)
                    return new() { UseCustomConfig = useCustomConfig, FilePath = filePath, ConfigString = fileContent };

                // A null result makes the next line throw, and the catch returns the empty
                // fallback.
                MELDADEXFlashExtensionConfiguration? result = JsonConvert.DeserializeObject<MELDADEXFlashExtensionConfiguration>(fileContent);
                result.FilePath = filePath;
                return result;
            }
            catch { }
            return new() { UseCustomConfig = useCustomConfig, FilePath = filePath };
        }
    }

    /// <summary>
    /// Blank text returns default(T) and caches nothing; compressed text is recognised by
    /// IsCompressed, anything else is read as JSON.
    /// </summary>
    public T GetConfig<T>()
    {
        if (config != null)
            return (T)config;

        if (string.IsNullOrWhiteSpace(ConfigString))
            return default;

        if (ConfigString.IsCompressed())
            config = DataStringHelper.Decompress<T>(ConfigString);
        else
            config = JsonConvert.DeserializeObject<T>(ConfigString);
        return (T)config;
    }

    public void SaveConfig<T>(T config)
    {
        this.config = config;
        // Custom mode writes T itself as indented JSON, the same text LoadFromFile later keeps as
        // ConfigString.
        if (UseCustomConfig)
        {
            SaveConfigFile((object)config);
            return;
        }

        // Set on the field, not the property, so the cache assigned above survives.
        this.configString = DataStringHelper.Compress(this.config);
        SaveConfigFile(this);
    }

    protected virtual void SaveConfigFile(object config)
    {
        if (!string.IsNullOrEmpty(Path.GetDirectoryName(FilePath)) && !Directory.Exists(Path.GetDirectoryName(FilePath)))
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));

        using (new MELDADEXGlobalLocker(FilePath))
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(config, Formatting.Indented));
    }
}
