using System;
using System.IO;
using EPDM.Interop.epdm;
using epdmconnector;
using epdmconnector.EpdmObjects;
using SW.Common;

namespace epdmconnector.Tests
{
	// A vault view of its own in a temporary folder, set up as the vault's administrator would, and a connection to it.
	public sealed class TempVault : IDisposable
	{
		public TempVault(bool interactive = false)
		{
			Name = "Vault" + Guid.NewGuid().ToString("N");
			Work = Directory.CreateTempSubdirectory("epdm-test-").FullName;
			EdmStandIn.RegisterView(Name, Path.Combine(Work, "view"));
			EdmStandIn.AddVariable(Name, "Project");
			EdmStandIn.AddVariable(Name, "Description");
			Provider = new UserInteractionProvider { InteractiveMode = interactive };
			Pdm = new EpdmConnectionManager(Name, 0, Provider);
		}

		public string Name { get; }

		public string Work { get; }

		public UserInteractionProvider Provider { get; }

		public EpdmConnectionManager Pdm { get; }

		// A project folder created through the library.
		public FolderModel CreateFolder(string project = "P1")
		{
			var folder = new FolderModel(Pdm, "Default");
			Pdm.CreateFolder(folder, new System.Collections.Generic.Dictionary<string, object> { { "Variable:Project", project } });
			return folder;
		}

		// An EDA file on disk and its model in the folder (not yet in the vault).
		public T AddModel<T>(FolderModel folder, string name, string description = null, string content = "eda") where T : FileModel
		{
			var path = Path.Combine(Work, name);
			File.WriteAllText(path, content);
			var eda = new EdaFile { FilePath = path };
			if (description != null)
			{
				eda.Attributes["DESCRIPTION"] = description;
			}
			var model = (T)Activator.CreateInstance(typeof(T), Pdm, folder, eda, "Default");
			folder.FileModels.Add(model);
			return model;
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(Work, true);
			}
			catch (IOException)
			{
			}
		}
	}
}

namespace epdmconnector.Tests
{
	// Tests that change process-wide state (the console, the settings folder) run alone.
	[Xunit.CollectionDefinition("Global", DisableParallelization = true)]
	public class GlobalCollection
	{
	}
}
