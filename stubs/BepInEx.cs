// Stand-in for BepInEx, the mod loader: the plug-in base class and its attributes are plain;
// its config file does the real work (read, bound, written back with each entry's description and default).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
	public class BaseUnityPlugin : MonoBehaviour
	{
		// The config file is BepInEx/config/<GUID>.cfg under the current folder.
		protected BaseUnityPlugin()
		{
			var plugin = GetType().GetCustomAttribute<BepInPlugin>();
			Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
		}

		public ConfigFile Config { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name, this.Version) = (GUID, Name, new Version(Version));

		public string GUID { get; }
		public string Name { get; }
		public Version Version { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

		public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
		readonly string path;
		readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
		readonly List<(string section, string key, string text)> bound = new List<(string, string, string)>();

		public ConfigFile(string configPath)
		{
			path = Path.GetFullPath(configPath);
			if (!File.Exists(path)) return;
			string section = "";
			foreach (var text in File.ReadAllLines(path))
			{
				var line = text.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
				else if (!line.StartsWith("#") && equals > 0) read[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
			}
		}

		// The value in the file, else the default; the file is written back with every entry bound, the ones it lacked too.
		public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
		{
			var entry = new ConfigEntry<T> { Value = defaultValue };
			if (read.TryGetValue((definition.Section, definition.Key), out var text))
			{
				try
				{
					entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
				}
				catch (FormatException)
				{
					Debug.Log($"[Warning: BepInEx] {definition.Section} / {definition.Key}: \"{text}\" is not a {typeof(T).Name}; the default {Format(defaultValue)} is kept");
				}
			}
			bound.Add((definition.Section, definition.Key, $"## {configDescription.Description}\n# Setting type: {typeof(T).Name}\n# Default value: {Format(defaultValue)}\n{definition.Key} = {Format(entry.Value)}\n"));
			Save();
			return entry;
		}

		// Entries in the file that nothing bound stay in it.
		void Save()
		{
			var orphans = read.Where(r => !bound.Any(b => (b.section, b.key) == r.Key)).Select(r => (r.Key.Item1, r.Key.Item2, $"{r.Key.Item2} = {r.Value}\n"));
			var file = new StringBuilder();
			foreach (var section in bound.Concat(orphans).GroupBy(e => e.Item1).OrderBy(g => g.Key, StringComparer.Ordinal))
				file.Append($"[{section.Key}]\n\n").Append(string.Concat(section.Select(e => e.Item3 + "\n")));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, file.ToString());
		}

		static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public class ConfigDefinition
	{
		public ConfigDefinition(string section, string key) => (Section, Key) = (section, key);

		public string Section { get; }
		public string Key { get; }
	}

	public class ConfigDescription
	{
		/// <summary>
		/// This stub drops acceptable values and tags. BepInEx keeps them and clamps values to the
		/// acceptable range.
		/// </summary>
		public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) => Description = description;

		public string Description { get; }
	}

	public abstract class AcceptableValueBase { }

	public sealed class ConfigEntry<T>
	{
		/// <summary>
		/// The setter is internal in this stub. In BepInEx it is public, and setting it saves the
		/// file by default.
		/// </summary>
		public T Value { get; internal set; }
	}
}
