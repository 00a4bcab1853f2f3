// Stand-in for the plugin framework that hosts the plugin: its plugin interface and configuration
// storage, the [PluginService] services (commands, framework ticks, log, game textures), the UI
// builder and the interface helpers (icons, colours). No registry serves it; only the members the
// plugin calls are here, and the host program (example/) drives them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Configuration;
using Dalamud.Game.Command;
using Dalamud.Interface;
using Dalamud.Interface.Textures;
using Dalamud.Interface.Textures.TextureWraps;
using Dalamud.Plugin.Services;
using Newtonsoft.Json;

namespace Dalamud.Configuration
{
    public interface IPluginConfiguration
    {
        int Version { get; set; }
    }
}

namespace Dalamud.IoC
{
    /// <summary>Marks a static property that the host fills with one of its services before the plugin is built.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PluginServiceAttribute : Attribute
    {
    }
}

namespace Dalamud.Plugin
{
    public interface IDalamudPlugin : IDisposable
    {
    }

    public interface IDalamudPluginInterface
    {
        UiBuilder UiBuilder { get; }

        IPluginConfiguration? GetPluginConfig();

        void SavePluginConfig(IPluginConfiguration? currentConfig);
    }

    /// <summary>
    /// Keeps the plugin's configuration as JSON in a folder the host names; the file records the
    /// configuration's type, so it is read back as the type that was saved.
    /// </summary>
    public class DalamudPluginInterface : IDalamudPluginInterface
    {
        private static readonly JsonSerializerSettings Settings = new()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
        };

        private readonly string configFile;

        public DalamudPluginInterface(string configDirectory, string internalName)
        {
            configFile = Path.Combine(configDirectory, internalName + ".json");
        }

        public UiBuilder UiBuilder { get; } = new();

        public IPluginConfiguration? GetPluginConfig()
        {
            if (!File.Exists(configFile)) return null;
            try
            {
                return JsonConvert.DeserializeObject<IPluginConfiguration>(File.ReadAllText(configFile), Settings);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void SavePluginConfig(IPluginConfiguration? currentConfig)
        {
            if (currentConfig == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(configFile)!);
            File.WriteAllText(configFile, JsonConvert.SerializeObject(currentConfig, typeof(IPluginConfiguration), Settings));
        }
    }
}

namespace Dalamud.Game.Command
{
    public sealed class CommandInfo
    {
        public delegate void HandlerDelegate(string command, string arguments);

        public CommandInfo(HandlerDelegate handler)
        {
            Handler = handler;
        }

        public HandlerDelegate Handler { get; }

        public string HelpMessage { get; set; } = string.Empty;
    }
}

namespace Dalamud.Plugin.Services
{
    public interface ICommandManager
    {
        bool AddHandler(string command, CommandInfo info);

        bool RemoveHandler(string command);
    }

    public interface IFramework
    {
        delegate void OnUpdateDelegate(IFramework framework);

        event OnUpdateDelegate Update;

        TimeSpan UpdateDelta { get; }
    }

    public interface IPluginLog
    {
        void Error(Exception? exception, string messageTemplate);
    }

    public interface ITextureProvider
    {
        ISharedImmediateTexture GetFromGameIcon(GameIconLookup lookup);
    }

    public interface ISharedImmediateTexture
    {
        IDalamudTextureWrap GetWrapOrEmpty();
    }

    /// <summary>Keeps handlers by command name and runs a typed chat line through them.</summary>
    public class CommandManager : ICommandManager
    {
        private readonly Dictionary<string, CommandInfo> handlers = new(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyCollection<string> Commands => handlers.Keys;

        public bool AddHandler(string command, CommandInfo info) => handlers.TryAdd(command, info);

        public bool RemoveHandler(string command) => handlers.Remove(command);

        /// <summary>"/bth share" calls the /bth handler with "share"; false when no handler has the command.</summary>
        public bool ProcessCommand(string line)
        {
            var trimmed = line.Trim();
            int space = trimmed.IndexOf(' ');
            var command = space < 0 ? trimmed : trimmed[..space];
            if (!handlers.TryGetValue(command, out var info)) return false;
            info.Handler(command, space < 0 ? string.Empty : trimmed[(space + 1)..].Trim());
            return true;
        }
    }

    /// <summary>Raises Update once for each tick the host gives it, with the tick's length as the delta.</summary>
    public class Framework : IFramework
    {
        public event IFramework.OnUpdateDelegate? Update;

        public TimeSpan UpdateDelta { get; private set; }

        public void Tick(TimeSpan delta)
        {
            UpdateDelta = delta;
            Update?.Invoke(this);
        }
    }

    /// <summary>Writes each entry to the standard error stream, as the host's log console shows it.</summary>
    public class PluginLog : IPluginLog
    {
        public void Error(Exception? exception, string messageTemplate) => Console.Error.WriteLine($"[log] error: {messageTemplate} {exception?.Message}");
    }

    /// <summary>
    /// There is no game data here: a game icon's texture is a wrap whose Handle is the icon id, so
    /// what draws it can tell which icon it is.
    /// </summary>
    public class TextureProvider : ITextureProvider
    {
        public ISharedImmediateTexture GetFromGameIcon(GameIconLookup lookup) => new GameIconTexture(lookup.IconId);

        private sealed class GameIconTexture(uint iconId) : ISharedImmediateTexture, IDalamudTextureWrap
        {
            public nint Handle => (nint)iconId;

            public IDalamudTextureWrap GetWrapOrEmpty() => this;
        }
    }
}

namespace Dalamud.Interface.Textures
{
    public readonly struct GameIconLookup
    {
        public GameIconLookup(uint iconId)
        {
            IconId = iconId;
        }

        public uint IconId { get; }
    }
}

namespace Dalamud.Interface.Textures.TextureWraps
{
    public interface IDalamudTextureWrap
    {
        nint Handle { get; }
    }
}

namespace Dalamud.Interface
{
    public enum FontAwesomeIcon
    {
        Clock,
        Cog,
        FileExport,
        Link,
    }

    public static class FontAwesomeExtensions
    {
        /// <summary>No icon font here: the icon's name stands for its glyph.</summary>
        public static string ToIconString(this FontAwesomeIcon icon) => icon.ToString();
    }

    /// <summary>The host raises Draw each frame, and OpenMainUi or OpenConfigUi for its own buttons.</summary>
    public class UiBuilder
    {
        public static ImFontPtr IconFont { get; }

        public event Action? Draw;

        public event Action? OpenConfigUi;

        public event Action? OpenMainUi;

        public void RaiseDraw() => Draw?.Invoke();

        public void RaiseOpenConfigUi() => OpenConfigUi?.Invoke();

        public void RaiseOpenMainUi() => OpenMainUi?.Invoke();
    }
}

namespace Dalamud.Interface.Colors
{
    public static class ImGuiColors
    {
        public static Vector4 DalamudOrange { get; } = new(1f, 0.6f, 0.1f, 1f);
        public static Vector4 DalamudRed { get; } = new(0.9f, 0.1f, 0.1f, 1f);
        public static Vector4 DalamudWhite { get; } = new(1f, 1f, 1f, 1f);
        public static Vector4 DalamudYellow { get; } = new(1f, 0.9f, 0.3f, 1f);
        public static Vector4 HealerGreen { get; } = new(0.2f, 0.8f, 0.2f, 1f);
        public static Vector4 ParsedGold { get; } = new(0.9f, 0.75f, 0.3f, 1f);
    }
}

namespace Dalamud.Memory
{
    public static class MemoryHelper
    {
        /// <summary>The bytes with one zero byte after them, unless they already end in one.</summary>
        public static byte[] NullTerminate(byte[] bytes)
        {
            if (bytes.Length > 0 && bytes[^1] == 0) return bytes;
            var terminated = new byte[bytes.Length + 1];
            bytes.CopyTo(terminated, 0);
            return terminated;
        }
    }
}
