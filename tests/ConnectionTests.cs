/*
 * Exercises the connection manager against a vault that a TempVault builds and that is disposed
 * when the test ends; v.Pdm is the manager under test, and EdmStandIn calls set up vault-side
 * state such as views, variables, workflows, serial number generators and deletions by another
 * user. The tests cover connecting, looking up and searching objects, folders, checkout,
 * variables, serial numbers, dictionaries, workflow transitions and embedded resources. Tests that
 * redirect the console or the user configuration folder sit in GlobalConnectionTests, which
 * inherits GlobalState and joins the "Global" collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EPDM.Interop.epdm;
using epdmconnector.EpdmObjects;
using SW.Common;
using SW.Common.Exceptions;
using Xunit;

namespace epdmconnector.Tests
{
	public class ConnectionTests
	{
		private const EdmObjectType FileType = EdmObjectType.EdmObject_File;

		// "a.txt" added to folder "P1", checked in when asked.
		internal static FileModel Add(TempVault v, bool checkin = false)
		{
			// Add is internal and static so GlobalConnectionTests can reuse it; without checkin
			// the file stays checked out after the add, which CheckoutOfAnEmptyListDoesNothing
			// depends on.
			var folder = v.CreateFolder();
			var model = v.AddModel<FileModel>(folder, "a.txt", "Desc");
			v.Pdm.AddItemsToFolder(folder);
			if (checkin)
			{
				v.Pdm.CheckinFolder(folder);
			}
			return model;
		}

		[Fact]
		public void ConnectLogsInToTheNamedView()
		{
			using var v = new TempVault();
			// Connect is given the name here; the assertions expect the root at the view folder
			// under v.Work, and a vault name resolved from a path that was never created on disk.
			v.Pdm.Connect(v.Name);
			Assert.True(v.Pdm.Connected);
			Assert.Equal(v.Name, v.Pdm.GetVaultName());
			Assert.Contains(v.Name, v.Pdm.GetVaultsList(true));
			Assert.Equal(Path.Combine(v.Work, "view"), v.Pdm.RootFolderPath);
			Assert.Equal(v.Name, v.Pdm.GetVaultNameFromPath(Path.Combine(v.Pdm.RootFolderPath, "P", "x.txt")));
			Assert.Equal(Environment.UserName, v.Pdm.GetCurrentUser().Name);
		}

		[Fact]
		public void ConnectToAnUnknownVaultStaysDisconnected()
		{
			// A GUID suffix keeps the name from matching any registered vault; Connect is expected
			// to return without throwing and leave Connected false.
			var pdm = new EpdmConnectionManager("NoSuchVault" + Guid.NewGuid());
			pdm.Connect();
			Assert.False(pdm.Connected);
		}

		[Fact]
		public void ConnectToAnOldVaultNamesBothVersions()
		{
			using var v = new TempVault();
			// Registers a view at "old" under the same vault name with 16 and 5; the exception
			// message is expected to name 16.5 and, later in the text, 17.0.
			EdmStandIn.RegisterView(v.Name, Path.Combine(v.Work, "old"), 16, 5);
			var e = Assert.Throws<IntegrationException>(() => v.Pdm.Connect());
			Assert.Matches("16\\.5.*17\\.0", e.Message);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ConnectAgainLogsInOnlyToAnotherVault(bool other)
		{
			using var v = new TempVault();
			using var w = new TempVault();
			var first = v.Pdm.Vault;
			// Reconnecting with the same name in upper case is expected to keep the same Vault
			// object, so names compare without case and no new login happens; another vault's name
			// gives a new object rooted at that vault.
			v.Pdm.Connect(other ? w.Name : v.Name.ToUpperInvariant());
			Assert.Equal(other, !ReferenceEquals(first, v.Pdm.Vault));
			Assert.Equal(other ? w.Name : v.Name, v.Pdm.Vault.RootFolder.Name);
		}

		[Fact]
		public void LookUpReturnsTheVaultObjects()
		{
			using var v = new TempVault();
			var model = Add(v, true);
			var folder = model.Parent;
			// Each lookup below is expected to reach the same objects by id, by path and by name
			// in the folder, where "A.TXT" finds "a.txt"; one checkin gives one version.
			var file = (IEdmFile5)v.Pdm.GetObject(FileType, model.FileId);
			Assert.False(v.Pdm.IsObjectDeleted(file));
			Assert.Equal(folder.FolderId, v.Pdm.GetFirstFolder(file).ID);
			Assert.Equal("P1", v.Pdm.GetObject(EdmObjectType.EdmObject_Folder, folder.FolderId).Name);
			Assert.Equal(file.ID, v.Pdm.GetFileFromPath(model.LocalPath).ID);
			Assert.Equal(file.ID, v.Pdm.GetFileInFolder(folder.GetEdmFolder, "A.TXT").ID);
			Assert.Equal(folder.FolderId, v.Pdm.GetFolderFromPath(folder.LocalPath).ID);
			Assert.Single(v.Pdm.GetFileVersions(file));
		}

		[Fact]
		public void LookUpMissesGiveNullAndRelativePathsStartAtTheRoot()
		{
			using var v = new TempVault();
			var folder = Add(v).Parent;
			// 9999 is an id that no file in the new vault has; a relative path such as "P1" is
			// resolved from the root folder.
			Assert.Null(v.Pdm.GetObject(FileType, 9999));
			Assert.Null(v.Pdm.GetFileInFolder(folder.GetEdmFolder, "b.txt"));
			Assert.Equal(folder.FolderId, v.Pdm.GetFolderFromPath("P1").ID);
		}

		[Fact]
		public void GetObjectOfADeletedFileReturnsTheFileNowOnItsPath()
		{
			using var v = new TempVault();
			var old = Add(v);
			var folder = old.Parent;
			// After another user deletes the file, its id alone finds nothing; clearing FileModels
			// makes the next add upload only the new model, which gets a new id, and the old id
			// then leads to the file now at the old path.
			EdmStandIn.DeleteByOtherUser(v.Name, old.FileId);
			Assert.Null(v.Pdm.GetObject(FileType, old.FileId));
			folder.FileModels.Clear();
			var now = v.AddModel<FileModel>(folder, "a.txt");
			v.Pdm.AddItemsToFolder(folder);
			Assert.NotEqual(old.FileId, now.FileId);
			Assert.Equal(now.FileId, v.Pdm.GetObject(FileType, old.FileId).ID);
			// A file with no parent folder counts as deleted and has no path to look at.
			Assert.Null(new FolderlessFiles(v.Name).GetObject(FileType, now.FileId));
		}

		/// <summary>
		/// GetFirstFolder is overridden to give null, so GetObject meets a file with no parent
		/// folder, the case the last assertion above checks.
		/// </summary>
		private sealed class FolderlessFiles : EpdmConnectionManager
		{
			public FolderlessFiles(string vaultName) : base(vaultName)
			{
			}

			public override IEdmFolder5 GetFirstFolder(IEdmFile5 edmFile) => null;
		}

		[Fact]
		public void SearchFindsByPatternFromAStartFolder()
		{
			using var v = new TempVault();
			var model = Add(v);
			var folder = model.Parent;
			// Names match without case and % acts as a wildcard; with the default arguments
			// "%.txt" is expected to find nothing, while with -1 and true it finds the one file.
			Assert.Equal(model.FileId, v.Pdm.SearchFileByName("A.txt").ID);
			Assert.Empty(v.Pdm.SearchObjectsByName("%.txt", FileType));
			Assert.Single(v.Pdm.SearchObjectsByName("%.txt", FileType, -1, true));
			Assert.Equal(model.FileId, v.Pdm.SearchObjectByName("a%", FileType, folder.FolderId).ID);
			Assert.Equal(folder.FolderId, v.Pdm.SearchFolderByName("p1").FolderId);
		}

		[Fact]
		public void SearchForAnEmptyNameThrows()
		{
			using var v = new TempVault();
			// Assert.Throws wants the exact type, so a plain ArgumentException would fail this
			// test.
			Assert.Throws<ArgumentNullException>(() => v.Pdm.SearchObjectsByName("", FileType));
		}

		[Fact]
		public void FoldersAreCreatedPickedTestedAndDeleted()
		{
			using var v = new TempVault();
			// The folder name is expected to be written to the Project variable; the folder counts
			// as empty until subfolder S exists, and SelectFolder, given a path outside
			// interactive mode, returns that folder.
			var folder = v.CreateFolder("P7");
			Assert.Equal(Path.Combine(v.Pdm.RootFolderPath, "P7"), folder.LocalPath);
			Assert.Equal("P7", v.Pdm.ReadVariables(folder.GetEdmFolder, new[] { "Project" })["Project"]);
			Assert.True(v.Pdm.IsEmptyFolder(folder));
			var sub = v.Pdm.CreateSubFolder(folder, "S");
			Assert.False(v.Pdm.IsEmptyFolder(folder));
			Assert.Equal(sub.ID, v.Pdm.SelectFolder(sub.LocalPath, "Pick").ID);
			Assert.True(v.Pdm.FolderHasRightsForIntegration(sub));
			// DeleteFolder is given a new model that wraps the subfolder and has its parent set.
			v.Pdm.DeleteFolder(new FolderModel(v.Pdm, "Default") { SetEdmFolder = sub, ParentFolder = folder });
			Assert.Null(v.Pdm.GetFolderFromPath(sub.LocalPath));
		}

		[Fact]
		public void CreateFolderTwiceThrows()
		{
			using var v = new TempVault();
			var folder = v.CreateFolder();
			// The model already holds a created folder, so a second CreateFolder is expected to
			// throw.
			Assert.Throws<InvalidOperationException>(() => v.Pdm.CreateFolder(folder));
		}

		[Fact]
		public void CreateFolderInteractiveTakesTheChosenParent()
		{
			using var v = new TempVault(true);
			var parent = v.CreateFolder();
			var folder = new FolderModel(v.Pdm, "Default") { ParentFolder = parent };
			// In interactive mode the value under "Variable:Project" names the new folder, which
			// is expected under the chosen parent's path.
			v.Pdm.CreateFolder(folder, new Dictionary<string, object> { { "Variable:Project", "P2" } }, true);
			Assert.Equal(Path.Combine(parent.LocalPath, "P2"), folder.LocalPath);
		}

		[Fact]
		public void CheckoutLocksAndUndoUnlocks()
		{
			using var v = new TempVault();
			var model = Add(v, true);
			v.Pdm.CheckoutFile(model);
			Assert.True(model.CheckedOut);
			v.Pdm.UndoFileCheckout(model);
			Assert.False(model.CheckedOut);
		}

		[Fact]
		public void CheckoutOfAnEmptyListDoesNothing()
		{
			using var v = new TempVault();
			var model = Add(v);
			// Empty lists are expected to be no-ops: the model that Add left checked out, with no
			// checkin, is not undone.
			v.Pdm.CheckoutFiles(new List<BaseFileModel>());
			v.Pdm.UndoFilesCheckout(new List<BaseFileModel>());
			Assert.True(model.CheckedOut);
		}

		[Fact]
		public void ReadVariablesGivesTheFileValuesAndTheVaultListSorted()
		{
			using var v = new TempVault();
			EdmStandIn.AddVariable(v.Name, "Alpha");
			var model = Add(v, true);
			Assert.Equal("Desc", v.Pdm.ReadVariables(model.GetEdmFile, new[] { "Description" })["Description"]);
			// The vault list is expected to be sorted by name, whatever order the variables were
			// added in.
			Assert.Equal(new[] { "Alpha", "Description", "Project" }, v.Pdm.GetVaultVariablesList());
		}

		[Fact]
		public void ReadVariablesGivesNullForNoValue()
		{
			using var v = new TempVault();
			var values = v.Pdm.ReadVariables(v.CreateFolder().GetEdmFolder, new[] { "Project", "Description" });
			Assert.Equal("P1", values["Project"]);
			// A variable with no value is present in the result with null rather than missing, so
			// the indexer does not throw.
			Assert.Null(values["Description"]);
		}

		[Fact]
		public void SerialNumbersAreAllocatedInTurn()
		{
			using var v = new TempVault();
			// With the format PRJ-{0:0000}, counter 1 gives PRJ-0001; a field named SerNo: plus
			// the generator name also draws a number, so it gets the next one, PRJ-0002.
			EdmStandIn.AddSerialNumberGenerator(v.Name, "Projects", "PRJ-{0:0000}");
			Assert.Equal("PRJ-0001", v.Pdm.GenerateSerialNumber("Projects"));
			Assert.Equal("PRJ-0002", v.Pdm.GetFieldValue("SerNo:Projects"));
			Assert.Equal(new[] { "Projects" }, v.Pdm.GetVaultSerialsGeneratorsList());
		}

		[Fact]
		public void GetFieldValueRejectsOtherFields()
		{
			using var v = new TempVault();
			// Without the SerNo: prefix, the name is expected to be rejected.
			Assert.Throws<ArgumentException>(() => v.Pdm.GetFieldValue("Projects"));
		}

		[Fact]
		public void DictionaryKeepsPairsUntilDeleted()
		{
			using var v = new TempVault();
			// Both calls to GetOrCreateDictionary with "D" must reach one dictionary, since both
			// pairs read back together; passing false gives null once the dictionary is gone.
			v.Pdm.SetDictionaryString(v.Pdm.GetOrCreateDictionary("D"), "k", "1");
			v.Pdm.SetDictionaryString(v.Pdm.GetOrCreateDictionary("D"), "k2", "2");
			var d = v.Pdm.GetOrCreateDictionary("D", false);
			Assert.Equal("2", v.Pdm.GetDictionaryString(d, "k2"));
			Assert.Equal(new Dictionary<string, string> { { "k", "1" }, { "k2", "2" } }, v.Pdm.ReadDictionary(d));
			v.Pdm.DeleteDictionary("D");
			Assert.Null(v.Pdm.GetOrCreateDictionary("D", false));
		}

		[Fact]
		public void MissingKeyIsNullAndAnAbsentDictionaryDeletesQuietly()
		{
			using var v = new TempVault();
			// Reading a key that was never set gives null, and deleting a dictionary that does not
			// exist is expected not to throw.
			Assert.Null(v.Pdm.GetDictionaryString(v.Pdm.GetOrCreateDictionary("D"), "k"));
			v.Pdm.DeleteDictionary("Absent");
			Assert.Null(v.Pdm.GetOrCreateDictionary("Absent", false));
		}

		[Theory]
		[InlineData("Released", true, "Released")]
		[InlineData("Nowhere", false, "WIP")]
		public void WorkflowTransitionChangesToAKnownState(string state, bool done, string now)
		{
			using var v = new TempVault();
			// Each rule reads as from-state>transition>to-state, starting in WIP: only Release is
			// offered, a move to Released succeeds and leaves Revise from Released, while the
			// unknown state Nowhere fails and the file stays in WIP.
			EdmStandIn.SetWorkflow(v.Name, "WIP", "WIP>Release>Released", "Released>Revise>WIP");
			var files = new List<BaseFileModel> { Add(v) };
			EdmChangeStateTransitionInfo[] transitions = null;
			// transitions is refilled by reference on each call; the returned batch is what the
			// transition runs on.
			var batch = v.Pdm.GetAvailableWorkflowTransitions(files, ref transitions);
			Assert.Equal("Release", Assert.Single(transitions).mbsTransitionName);
			Assert.Equal(done, v.Pdm.PerformWorkflowTransition(batch, state));
			v.Pdm.GetAvailableWorkflowTransitions(files, ref transitions);
			Assert.Equal(now, Assert.Single(transitions).mbsFromStateName);
		}

		[Fact]
		public void SelectFileNotInteractiveIsNull()
		{
			using var v = new TempVault();
			Add(v);
			// Outside interactive mode no file is picked, and the out parent is null as well.
			Assert.Null(v.Pdm.SelectFile("*.txt", out var parent));
			Assert.Null(parent);
		}

		[Fact]
		public void ResourcesHoldThePlaceholders()
		{
			// No vault name is given and Connect is never called, so the resources are read
			// without a vault; only the first characters of each placeholder are checked.
			var pdm = new EpdmConnectionManager();
			Assert.StartsWith("%PDF", new StreamReader(pdm.GetResourceAsStream("dummy.pdf")).ReadToEnd());
			Assert.StartsWith("AC1032", new StreamReader(pdm.GetResourceAsStream("dummy.dwg")).ReadToEnd());
		}
	}

	/// <summary>
	/// These tests redirect console input or output or the user configuration folder, which
	/// GlobalState restores, and the collection keeps them from running alongside other Global
	/// tests.
	/// </summary>
	[Collection("Global")]
	public sealed class GlobalConnectionTests : GlobalState
	{
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ConnectWithoutANameAsksTheUserOrThrows(bool interactive)
		{
			using var v = new TempVault(interactive);
			using var w = new TempVault();
			SW.Common.Configs.UserConfigManager.ConfigFolder = v.Work;
			Console.SetIn(new StringReader(v.Name + "\n"));
			// A null vault name leaves the choice to Connect: without interaction it throws, and
			// with interaction the name is read from console input and saved to user.json in the
			// configuration folder set above.
			var pdm = new EpdmConnectionManager(null, 0, v.Provider);
			if (!interactive)
			{
				Assert.Throws<IntegrationException>(() => pdm.Connect());
				return;
			}
			pdm.Connect();
			Assert.Equal(v.Name, pdm.Vault.RootFolder.Name);
			Assert.Contains(v.Name, File.ReadAllText(Path.Combine(v.Work, "user.json")));
		}

		[Fact]
		public void HostWindowsOpenAndTheUserIsAsked()
		{
			using var v = new TempVault(true);
			var model = ConnectionTests.Add(v);
			// In interactive mode the Show calls print what they would show; the text checks below
			// read those lines from Out.
			v.Pdm.ShowFolder(model.ParentFolderId);
			v.Pdm.ShowFile(model.FileId);
			v.Pdm.ShowSearchDialog();
			Assert.NotNull(v.Pdm.CreateDatacardView((IEdmFolder10)model.Parent.GetEdmFolder, model.FileId, 0, true, 0, 0, out _, out _));
			// Interactive SelectFile returns the file, and its folder through the out argument.
			Assert.Equal(model.FileId, v.Pdm.SelectFile("*.txt", out var parent).ID);
			Assert.Equal(model.ParentFolderId, parent.ID);
			Console.SetIn(new StringReader("c\n"));
			Assert.Equal(UserChoice.Cancel, v.Pdm.YesNoCancelMsgBox("Go on?"));
			var text = Out.ToString();
			Assert.Contains("Would show folder " + model.Parent.LocalPath + ".", text);
			Assert.Contains("with file a.txt selected", text);
			Assert.Contains("search window of vault " + v.Name, text);
		}

		[Fact]
		public void AddConflictAnsweredYesProceeds()
		{
			using var v = new TempVault(true);
			var first = ConnectionTests.Add(v);
			// A second model over the same folder makes a.txt a conflict; the answer y is expected
			// to link the second model to the file already in the vault, whereas ProjectTests,
			// without interaction, expects it to stay unlinked.
			var target = new FolderModel(v.Pdm, "Default") { SetEdmFolder = first.Parent.GetEdmFolder };
			var second = v.AddModel<FileModel>(target, "a.txt");
			Console.SetIn(new StringReader("y\n"));
			v.Pdm.AddItemsToFolder(target);
			Assert.Equal(first.FileId, second.FileId);
		}

		[Fact]
		public void DatacardOfAFileWithoutOneIsNullWithAMessage()
		{
			using var v = new TempVault(true);
			// Marks files with the txt extension as having no data card, so the view is null and
			// the reason goes to the console.
			EdmStandIn.SetNoDataCard(v.Name, "txt");
			var model = ConnectionTests.Add(v);
			Assert.Null(v.Pdm.CreateDatacardView((IEdmFolder10)model.Parent.GetEdmFolder, model.FileId, 0, false, 0, 0, out _, out _));
			Assert.Contains("There is no data card for the file a.txt.", Out.ToString());
		}
	}
}
