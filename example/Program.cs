/*
 * Builds a vault view in a fresh temporary folder with two variables and one serial number
 * generator, then connects with interactive mode turned off. It creates a folder with a Project
 * value and writes two local files. It wraps each file in a model on that folder and adds and
 * checks in the folder. It then finds each file by name and prints its Description variable, its
 * version count and the first version's comment. It ends by printing a generated serial number.
 * The connection must exist before the folder is created, and the file models must be in
 * FileModels before AddItemsToFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EPDM.Interop.epdm;
using epdmconnector;
using epdmconnector.EpdmObjects;
using SW.Common;

// The host's part: a vault view in a temporary folder, with its variables and one serial number generator.
var vaultName = "ExampleVault";
// Each run gets its own folder, which holds both the vault view (its "vault" subfolder) and the
// local files that are checked in.
var work = Directory.CreateTempSubdirectory("epdm-example-").FullName;
EdmStandIn.RegisterView(vaultName, Path.Combine(work, "vault"));
EdmStandIn.AddVariable(vaultName, "Project");
EdmStandIn.AddVariable(vaultName, "Description");
EdmStandIn.AddSerialNumberGenerator(vaultName, "Projects", "PRJ-{0:0000}");

var pdm = new EpdmConnectionManager(vaultName, 0, new UserInteractionProvider { InteractiveMode = false });
pdm.Connect();
Console.WriteLine($"Connected to {pdm.GetVaultName()}: {pdm.Connected}");

var folder = new FolderModel(pdm, "Default");
// The key uses the "Variable:NAME" form of the models' property dictionaries, so the value goes to
// the vault variable Project.
pdm.CreateFolder(folder, new Dictionary<string, object> { { "Variable:Project", "Demo" } });
Console.WriteLine($"Created folder '{folder.Name}' with ID {folder.FolderId}");

// The electrical project's files, each with the attribute that the default settings map to the "Description" variable.
File.WriteAllText(Path.Combine(work, "schematic.txt"), "schematic");
File.WriteAllText(Path.Combine(work, "drawings.pdf"), "drawings");
var schematic = new EdaFile { FilePath = Path.Combine(work, "schematic.txt") };
schematic.Attributes["DESCRIPTION"] = "Main schematic";
var drawings = new EdaFile { FilePath = Path.Combine(work, "drawings.pdf") };
drawings.Attributes["DESCRIPTION"] = "Drawings";
// Both models use the "Default" model configuration, whose fields decide which EDA attributes
// become vault variables.
folder.FileModels.Add(new FileModel(pdm, folder, schematic, "Default"));
folder.FileModels.Add(new PdfFileModel(pdm, folder, drawings, "Default"));

pdm.AddItemsToFolder(folder);
pdm.CheckinFolder(folder);

foreach (var name in new[] { "schematic.txt", "drawings.pdf" })
{
	// Each lookup goes by file name alone, so the loop relies on both names having been checked in
	// above.
	var file = pdm.SearchFileByName(name);
	var variables = pdm.ReadVariables(file, new[] { "Description" });
	var versions = pdm.GetFileVersions(file);
	Console.WriteLine($"Found {file.Name} (ID {file.ID}): Description '{variables["Description"]}', {versions.Count} version(s), comment '{versions[0].Comment}'");
}

Console.WriteLine($"Serial number: {pdm.GenerateSerialNumber("Projects")}");
