/*
 * Checks shared helpers: reference diffs, quantity BOMs, settings loading, file-name extensions
 * and console prompts. GlobalState takes a snapshot of Console input and output and of both
 * configuration folders when a test class is built, sends output to Out, and puts all of them back
 * in Dispose, which xUnit calls after each test. Test classes that change this process-wide state
 * join the "Global" collection, so xUnit does not run them in parallel with one another.
 */
using System;
using System.IO;
using System.Linq;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Common.FileReferences;
using SW.Common.Helpers.Validate;
using Xunit;

namespace epdmconnector.Tests
{
	// Restores process-wide state; captures the output.
	public abstract class GlobalState : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so these hold the values from before
		/// SetOut replaces the writer.
		/// </summary>
		private readonly TextReader _in = Console.In;
		private readonly TextWriter _out = Console.Out;
		private readonly string _folder = SWPDMConfigManager.ConfigFolder;
		private readonly string _users = UserConfigManager.ConfigFolder;
		protected readonly StringWriter Out = new StringWriter();

		protected GlobalState()
		{
			Console.SetOut(Out);
		}

		public void Dispose()
		{
			// Input is restored as well, since tests swap it with Console.SetIn.
			Console.SetIn(_in);
			Console.SetOut(_out);
			SWPDMConfigManager.ConfigFolder = _folder;
			UserConfigManager.ConfigFolder = _users;
		}
	}

	[Collection("Global")]
	public sealed class CommonTests : GlobalState
	{
		/// <summary>
		/// A quantity of zero or less gives an empty list, so a row can model a reference that is
		/// absent on one side; linked decides whether the reference has a file model.
		/// </summary>
		private static FileReferenceList Refs(string id, double quantity, bool linked)
		{
			var list = new FileReferenceList();
			if (quantity > 0)
			{
				list.AddReference(new FileReference { FileRefID = id, Quantity = quantity, fileModel = linked ? "m" : null });
			}
			return list;
		}

		/// <summary>
		/// The two sides use ids "a" and "A", so every row expects ids to match without regard to
		/// case; for example 2 then 3 with no model on the after side gives one "changed missing",
		/// and equal quantities give no entry, which joins to an empty string.
		/// </summary>
		[Theory]
		[InlineData(0, 2, true, "added")]
		[InlineData(2, 0, true, "removed")]
		[InlineData(2, 3, true, "changed")]
		[InlineData(2, 3, false, "changed missing")]
		[InlineData(2, 2, true, "")]
		public void ReferenceDiffNamesEachChange(double before, double after, bool linked, string expected)
		{
			var diffs = new FileReferenceDiffList(Refs("a", before, true), Refs("A", after, linked)).DiffList;
			var names = diffs.Select(d => (d.Added ? "added" : d.Removed ? "removed" : "changed") + (d.Missing ? " missing" : ""));
			Assert.Equal(expected, string.Join(",", names));
		}

		/// <summary>
		/// Lines "a" (1) and "A" (2) are expected to merge into a:3, keeping the first manufacturer
		/// M; the last assertion checks that the source line still holds 1.
		/// </summary>
		[Fact]
		public void QuantityBomSumsTheLinesOfOneId()
		{
			var bom = new BomBase(null);
			bom.AddBomLine(new BomLine { FileRefID = "a", Quantity = 1, Manufacturer = "M" });
			bom.AddBomLine(new BomLine { FileRefID = "b", Quantity = 1 });
			bom.AddBomLine(new BomLine { FileRefID = "A", Quantity = 2, Manufacturer = "N" });
			var lines = bom.ToQuantityBom().Lines.Select(l => $"{l.FileRefID}:{l.Quantity}:{l.Manufacturer}");
			Assert.Equal(new[] { "a:3:M", "b:1:" }, lines);
			Assert.Equal(1, bom.Lines[0].Quantity);
		}

		[Fact]
		public void MissingSettingsGiveDefaultsOnlyWhenAsked()
		{
			// A fresh folder name under the temp path, so no settings file exists there.
			SWPDMConfigManager.ConfigFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			var config = SWPDMConfigManager.EpdmConfig(true);
			Assert.True(config.EnsureFileIsNotDeleted);
			Assert.Empty(config.Models);
			Assert.Null(SWPDMConfigManager.EpdmConfig(false));
		}

		[Fact]
		public void ShippedSettingsMapTheDescription()
		{
			// The test output folder, where the shipped settings file is expected to be found.
			SWPDMConfigManager.ConfigFolder = AppContext.BaseDirectory;
			var config = SWPDMConfigManager.EpdmConfig(false);
			var model = config.GetModelConfig("default");
			Assert.True(config.EnsureFileIsNotDeleted && model.DoExport);
			Assert.Equal("{Variable:Project}", model.FolderName);
			var field = Assert.Single(model.Fields);
			Assert.Equal(("Description", "DESCRIPTION", EpdmFieldDirection.Appliable), (field.Variable, field.Attribute, field.Direction));
		}

		[Theory]
		[InlineData("a.b.pdf", ".b.pdf", "a")]
		[InlineData("x.y\\a.dwg", ".dwg", "x.y\\a")]
		[InlineData("readme", "", "readme")]
		public void ExtensionsStartAtTheFirstDotOfTheName(string name, string extensions, string rest)
		{
			// In "x.y\\a.dwg" the dot in the folder part is passed over, and a name with no dot
			// gives an empty extension.
			Assert.Equal(extensions, name.GetFileExtensions());
			Assert.Equal(rest, name.GetFileNameWithoutExtensions());
		}

		[Theory]
		[InlineData(false, "n", true, UserChoice.Yes)]
		[InlineData(true, "y", true, UserChoice.Yes)]
		[InlineData(true, "c", false, UserChoice.Cancel)]
		[InlineData(true, "", false, UserChoice.No)]
		public void ProviderAsksOnlyWhenInteractive(bool interactive, string answer, bool yes, UserChoice choice)
		{
			// The answer is given three times, one line for each prompt that may read it; in
			// non-interactive mode the rows expect Yes without reading, and the error question is
			// expected to give false and print nothing.
			Console.SetIn(new StringReader(string.Join("\n", answer, answer, answer)));
			var provider = new UserInteractionProvider { InteractiveMode = interactive };
			Assert.Equal(yes, provider.AskUserYesNo("Q1"));
			Assert.Equal(choice, provider.AskUserYesNoCancel("Q2"));
			Assert.Equal(interactive && yes, provider.AskUserAboutError("AddFileToVaultError", "x.txt", false));
			Assert.Equal(interactive, Out.ToString().Contains("A file could not be added to the vault: x.txt"));
		}
	}
}
