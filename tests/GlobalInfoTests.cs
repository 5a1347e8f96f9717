/*
 * Checks the per-document state that GlobalInfo keeps for the browser. Default settings are stored
 * against each document and dropped only for the document that closes. A configuration change made
 * while the pane is hidden sets a flag on that document until it is cleared. The journaling-mode
 * check reads the modes of the current document. Each test builds a TestHost, which loads the
 * add-in through OnStartup and activates a project view, and disposing it shuts the add-in down;
 * tests share process-wide state and so run one at a time.
 */
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Xunit;

namespace FabricationPartBrowser.Tests
{
    public class GlobalInfoTests
    {
        [Fact]
        public void SettingsAreKeptPerDocumentAndDroppedWhenItCloses()
        {
            using (TestHost host = new TestHost())
            {
                // Made without its constructor, which builds a ServiceGroup that holds WPF types.
                var settings = (Fabrication.PartBrowserSettings)RuntimeHelpers.GetUninitializedObject(typeof(Fabrication.PartBrowserSettings));
                // A second document with its own settings shows that closing one document removes
                // only that document's entry.
                var otherSettings = (Fabrication.PartBrowserSettings)RuntimeHelpers.GetUninitializedObject(typeof(Fabrication.PartBrowserSettings));
                Document other = host.NewDocument("Other", false, true);
                GlobalInfo.SetDefaultSetting(host.Doc, settings);
                GlobalInfo.SetDefaultSetting(other, otherSettings);
                Assert.Same(settings, GlobalInfo.GetDefaultSetting(host.Doc));

                // Closing the document is what clears its entry, so afterwards GetDefaultSetting
                // returns null for it rather than the earlier object.
                host.UIApp.CloseDocument(host.Doc);

                Assert.Null(GlobalInfo.GetDefaultSetting(host.Doc));
                Assert.Same(otherSettings, GlobalInfo.GetDefaultSetting(other));
            }
        }

        [Fact]
        public void AConfigurationChangedWhileThePaneIsHiddenMarksTheDocument()
        {
            using (TestHost host = new TestHost())
            {
                using (Transaction transaction = new Transaction(host.Doc, "Part type"))
                {
                    transaction.Start();
                    // Creating a part type inside a committed transaction does not count as a
                    // configuration change, so the flag stays false after it.
                    FabricationPartType.Create(host.Doc, host.Button(0, 0), 0);
                    transaction.Commit();
                }
                Assert.False(GlobalInfo.IsFabConfigChanged(host.Doc));

                using (Transaction transaction = new Transaction(host.Doc, "Profile"))
                {
                    transaction.Start();
                    // Setting the configuration again with the "Shop" profile is the change that
                    // marks the document.
                    TestHost.Configuration(host.Doc).SetConfiguration(host.Info, "Shop");
                    transaction.Commit();
                }
                Assert.True(GlobalInfo.IsFabConfigChanged(host.Doc));

                // Passing false clears the flag, as the browser must do once it has caught up with
                // the change.
                GlobalInfo.MarkFabConfigChanged(host.Doc, false);
                Assert.False(GlobalInfo.IsFabConfigChanged(host.Doc));
            }
        }

        [Fact]
        public void TheJournalingModeIsRefusedInFamilyDocumentsSketchModeAndEditModesButGroupOrAssemblyEdit()
        {
            using (TestHost host = new TestHost())
            {
                // A project document with no sketch or edit mode set is the valid case.
                Assert.True(GlobalInfo.IsValidJournalingMode());

                host.Doc.IsInSketchMode = true;
                Assert.False(GlobalInfo.IsValidJournalingMode());
                host.Doc.IsInSketchMode = false;

                host.Doc.IsInEditMode = true;
                Assert.False(GlobalInfo.IsValidJournalingMode());
                // IsInEditMode is still true here, so group edit mode overrides plain edit mode;
                // assembly edit mode, set next, does the same on its own.
                host.Doc.IsInGroupEditMode = true;
                Assert.True(GlobalInfo.IsValidJournalingMode());
                host.Doc.IsInGroupEditMode = false;
                host.Doc.IsInAssemblyEditMode = true;
                Assert.True(GlobalInfo.IsValidJournalingMode());

                // Activating a view of a family document makes that document current, and a family
                // document is refused whatever modes the project document still has set.
                host.UIApp.ActivateView(new View(host.NewDocument("Family", true, false), "Family view"));
                Assert.False(GlobalInfo.IsValidJournalingMode());
            }
        }
    }
}
