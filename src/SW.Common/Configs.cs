/*
 * SWPDMConfigManager reads the epdm, swe and ssa JSON settings files from a settable folder into
 * section objects. A missing file yields either defaults or null, and invalid JSON is logged and
 * rethrown. UserConfigManager chooses a vault from a list: first the one remembered in user.json,
 * then the only one listed, and otherwise it asks on the console and remembers the answer. The
 * section classes describe model configurations with their variable-to-attribute fields, BOM
 * settings, the design section and the object names, and lookups by model ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using SW.Common.Configs.Sections;
using SW.Common.Interfaces;

namespace SW.Common.Configs
{
	public static class SWPDMConfigManager
	{
		private static readonly ILog _logger = SW.Common.Logger.LogManager.GetLogger("SWPDMConfigManager");
		private static string _configFolder;

		/// <summary>
		/// Property names ignore case, comments and trailing commas are accepted, and enums are
		/// written as names such as "ReadOnly"; user.json uses the same options.
		/// </summary>
		internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
		{
			PropertyNameCaseInsensitive = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
			WriteIndented = true,
			Converters = { new JsonStringEnumConverter() }
		};

		// The folder holding the settings files: set here, else the SWPDM_CONFIG_DIR variable, else the program's folder.
		public static string ConfigFolder
		{
			get
			{
				if (!string.IsNullOrEmpty(_configFolder))
				{
					return _configFolder;
				}
				var fromEnvironment = Environment.GetEnvironmentVariable("SWPDM_CONFIG_DIR");
				return string.IsNullOrEmpty(fromEnvironment) ? AppContext.BaseDirectory : fromEnvironment;
			}
			set { _configFolder = value; }
		}

		public static EpdmConfigurationSection EpdmConfig(bool useDefaults) => Read<EpdmConfigurationSection>("epdm.json", useDefaults);

		public static SweConfigurationSection SweConfig(bool useDefaults) => Read<SweConfigurationSection>("swe.json", useDefaults);

		public static SsaConfigurationSection SsaConfig(bool useDefaults) => Read<SsaConfigurationSection>("ssa.json", useDefaults);

		private static T Read<T>(string fileName, bool useDefaults) where T : class, new()
		{
			var path = Path.Combine(ConfigFolder, fileName);
			if (!File.Exists(path))
			{
				_logger.Debug($"Read: {path} not found, defaults: {useDefaults}");
				// With defaults, the section's own initialisers apply, for example
				// EnsureFileIsNotDeleted true and an empty Models list.
				return useDefaults ? new T() : null;
			}
			_logger.Debug($"Read: {path}");
			try
			{
				// A file holding only JSON null follows the same defaults-or-null rule; only JSON
				// errors are logged here, and other exceptions pass through.
				return JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions) ?? (useDefaults ? new T() : null);
			}
			catch (JsonException ex)
			{
				_logger.Error($"Read: {path} is not valid: {ex.Message}");
				throw;
			}
		}
	}

	public static class UserConfigManager
	{
		private static readonly ILog _logger = SW.Common.Logger.LogManager.GetLogger("UserConfigManager");

		// Where the user's choices are remembered (user.json).
		public static string ConfigFolder { get; set; } =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "swpdm");

		private class UserConfig
		{
			public string Vault { get; set; }
		}

		public static string GetVault(bool interactive, List<string> vaults)
		{
			vaults = vaults ?? new List<string>();
			var path = Path.Combine(ConfigFolder, "user.json");
			var remembered = ReadUserConfig(path)?.Vault;
			// A remembered vault that is no longer listed is ignored: with "Old" remembered and
			// vaults A and B in non-interactive mode, the result is null.
			var listed = vaults.Find(v => string.Equals(v, remembered, StringComparison.OrdinalIgnoreCase));
			if (listed != null)
			{
				_logger.Debug($"GetVault: remembered vault {listed}");
				return listed;
			}
			if (vaults.Count == 1)
			{
				_logger.Debug($"GetVault: the only vault {vaults[0]}");
				return vaults[0];
			}
			if (!interactive || vaults.Count == 0)
			{
				_logger.Debug($"GetVault: no vault chosen among {vaults.Count}");
				return null;
			}
			var chosen = AskVault(vaults);
			// Only an answer given at the console is saved; a remembered or sole vault is not
			// written again.
			if (chosen != null)
			{
				WriteUserConfig(path, new UserConfig { Vault = chosen });
			}
			return chosen;
		}

		// Numbered list on the console; the answer is a number or a vault name, an empty answer chooses none.
		private static string AskVault(List<string> vaults)
		{
			Console.Out.WriteLine("Choose the vault:");
			for (var i = 0; i < vaults.Count; i++)
			{
				Console.Out.WriteLine($"  {i + 1}. {vaults[i]}");
			}
			// Unmatched answers repeat the question: with three vaults, "0" or "7" asks again,
			// while the end of input returns null.
			while (true)
			{
				Console.Out.Write($"Vault number (1-{vaults.Count}): ");
				Console.Out.Flush();
				var answer = Console.In.ReadLine()?.Trim();
				if (string.IsNullOrEmpty(answer))
				{
					_logger.Debug("AskVault: no answer");
					return null;
				}
				// Numbers are tried before names, so with vaults A and "2", the answer "2" picks
				// the second entry by position.
				if (int.TryParse(answer, out var number) && number >= 1 && number <= vaults.Count)
				{
					_logger.Debug($"AskVault: chosen {vaults[number - 1]}");
					return vaults[number - 1];
				}
				var byName = vaults.Find(v => string.Equals(v, answer, StringComparison.OrdinalIgnoreCase));
				if (byName != null)
				{
					_logger.Debug($"AskVault: chosen {byName}");
					return byName;
				}
			}
		}

		private static UserConfig ReadUserConfig(string path)
		{
			try
			{
				// A missing, unreadable or invalid file is logged and treated as having no
				// remembered vault.
				return File.Exists(path) ? JsonSerializer.Deserialize<UserConfig>(File.ReadAllText(path), SWPDMConfigManager.JsonOptions) : null;
			}
			catch (Exception ex)
			{
				_logger.Warn($"ReadUserConfig: {path}: {ex.Message}");
				return null;
			}
		}

		private static void WriteUserConfig(string path, UserConfig config)
		{
			try
			{
				// Write failures are only logged, and the chosen vault is still returned.
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, JsonSerializer.Serialize(config, SWPDMConfigManager.JsonOptions));
			}
			catch (Exception ex)
			{
				_logger.Warn($"WriteUserConfig: {path}: {ex.Message}");
			}
		}
	}
}

namespace SW.Common.Configs.Sections
{
	public enum EpdmFieldDirection
	{
		Appliable,
		ReadOnly
	}

	public class EpdmConfigurationSection
	{
		public bool EnsureFileIsNotDeleted { get; set; } = true;
		public List<EpdmModelConfiguration> Models { get; set; } = new List<EpdmModelConfiguration>();

		public EpdmModelConfiguration GetModelConfig(string modelId)
		{
			// Never null: an unknown ID, or a null Models list, gives a new configuration with
			// that ID, no fields and no folder template.
			return Models?.Find(m => m != null && string.Equals(m.ModelId, modelId, StringComparison.OrdinalIgnoreCase))
				?? new EpdmModelConfiguration { ModelId = modelId };
		}
	}

	public class EpdmModelConfiguration
	{
		public string ModelId { get; set; }
		public bool DoExport { get; set; } = true;
		// Name template for folders: each "{KEY}" is replaced by the value of KEY.
		public string FolderName { get; set; }
		public List<EpdmFieldConfiguration> Fields { get; set; } = new List<EpdmFieldConfiguration>();
	}

	public class EpdmFieldConfiguration
	{
		public string Variable { get; set; }
		public string Attribute { get; set; }
		public EpdmFieldDirection Direction { get; set; } = EpdmFieldDirection.Appliable;
	}

	public class EpdmBomConfiguration : IBomConfiguration
	{
		// "Reference" or empty, "Computed", "Derived".
		public string BomType { get; set; }
		public string ChildModelConfig { get; set; }
		public string BomName { get; set; }
	}

	public class SweConfigurationSection
	{
		public SweGeneralSection General { get; set; } = new SweGeneralSection();
	}

	public class SweGeneralSection
	{
		public bool RemoveProjectAfterCheckin { get; set; }
	}

	public class SsaConfigurationSection
	{
		public List<SsaObjectConfiguration> Objects { get; set; } = new List<SsaObjectConfiguration>();

		public SsaObjectConfiguration FindObjectByModelId(string modelId)
		{
			// Unlike GetModelConfig, this returns null when no object matches.
			return Objects?.Find(o => o != null && string.Equals(o.ModelId, modelId, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class SsaObjectConfiguration
	{
		public string ModelId { get; set; }
		public string UIName { get; set; }
	}
}
