/*
 * Drives the add-in through the Begin/End call pairs the host uses, each fact running on the
 * shared UI thread through Ui.Run. Most facts build the Harness with open set to false, so the
 * add-in is checked before any view exists, and they call Open only where the view matters.
 * Results are read back through the add-in's interfaces and properties, and through the messages
 * the harness records.
 */
using PWCommon;
using PWID.Enumerations;
using PWID.EventArgs;
using PWID.Interfaces;
using PWUtil5;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PWPROJECT3.Tests
{
    public class AddinTests
    {
        [Fact]
        public void InitialiseKeepsKernelAndSubscribesToNewProject() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                Assert.Same(h.Kernel.UserInterface, h.Addin.PWPOUiKernel);
                Assert.Same(h.Kernel, h.Addin.PWBO);
                Assert.NotNull(h.Addin.MainLanguage);
                // A stored profile gives NewProject something to clear; the empty string read back
                // shows the add-in reacted to the kernel's new project.
                h.Addin.EndSetInformation(h.Addin.BeginSetInformation("VIEWMODE=TABLEVIEW\n", null, null));
                h.Kernel.NewProject();
                Assert.Equal("", h.Addin.EndGetInformation(h.Addin.BeginGetInformation(null, null)));
            }
        });

        [Fact]
        public void SetLanguageReadsTheNameFromTheLanguageFile() => Ui.Run(() =>
        {
            // Only the 1031 file exists, so under the 1033 the harness selects, the name stays the
            // English default until SetLanguage switches.
            Harness.WithLanguage("[clsAddin]\nclsAddin=Projektansicht\n", () =>
            {
                using (Harness h = new Harness(open: false))
                {
                    Assert.Equal("Project view", h.Addin.Name);
                    h.Addin.EndSetLanguage(h.Addin.BeginSetLanguage(1031, null, null));
                    Assert.Equal("Projektansicht", h.Addin.Name);
                    Assert.Equal(1031, h.Addin.Language);
                }
            });
        });

        [Fact]
        public void UserInterfaceInfoNamesTheViewForInsertedWindowsOnly() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                IQuaneVelControlInformation info = h.Addin;
                // Only the inserted-window type names a control, the one Harness.Open creates; the
                // window type gives an empty name, PROJECTVIEW no info at all.
                Assert.Equal("ctrlProjectView", info.EndGetUserInterfaceInfo(info.BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType.enmUserinterfaceType_InsertWnd, "", null, null)).ControlName);
                Assert.Equal("", info.EndGetUserInterfaceInfo(info.BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType.enmUserinterfaceType_Window, "", null, null)).ControlName);
                Assert.Null(info.EndGetUserInterfaceInfo(info.BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType.PROJECTVIEW, "", null, null)));
            }
        });

        [Fact]
        public void StartApplicationShowsAModalWindowForTheWindowTypeOnly() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                IQuaneVelAddinKernel addin = h.Addin;
                Assert.Equal("", addin.EndStartApplication(addin.BeginStartApplication(QuaneVelEnumUserinterfaceType.enmUserinterfaceType_InsertWnd, "", null, null)));
                // The window type returns the invoke id that the later window load must carry.
                string id = addin.EndStartApplication(addin.BeginStartApplication(QuaneVelEnumUserinterfaceType.enmUserinterfaceType_Window, "", null, null));
                Assert.NotEqual("", id);
                bool shown = false;
                // The handler is attached after the call, so the window is expected to load only
                // once Pump runs the message loop; closing through BeginInvoke lets the handler
                // return first.
                h.Kernel.UserInterface.WindowLoadEvent += (s, e) =>
                {
                    Form f = (Form) ((PWHost.clsWindow) h.Kernel.UserInterface.WindowCollection.Last()).Control;
                    shown = e.InvokeId == id && f.Modal;
                    f.BeginInvoke((MethodInvoker) f.Close);
                };
                Ui.Pump(200);
                Assert.True(shown);
            }
        });

        [Fact]
        public void ProfileComesFromTheOpenViewElseTheStoredString() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                h.Addin.EndSetInformation(h.Addin.BeginSetInformation("VIEWMODE=TABLEVIEW\n", null, null));
                Assert.Equal("VIEWMODE=TABLEVIEW\n", h.Addin.EndGetInformation(h.Addin.BeginGetInformation(null, null)));
                h.Open();
                // With the view open the profile is built from the grid, so the changed width
                // shows up as CHANNEL|77|1.
                h.Grid.Cols["CHANNEL"].Width = 77;
                string live = h.Addin.EndGetInformation(h.Addin.BeginGetInformation(null, null));
                Assert.StartsWith("VIEWMODE=TABLEVIEW\nColSort=TAG;1\nColWidth=TAG|150|1|DATACHANGED|20|1|DEVICECHANGED|20|1|CONNECTED|20|1|CHANNEL|77|1|", live);
                ((IQuaneVelControl) h.View).Unload();
                // Unloading the view leaves the add-in holding the last live profile.
                Assert.Equal(live, h.Addin.EndGetInformation(h.Addin.BeginGetInformation(null, null)));
            }
        });

        [Fact]
        public void UnloadDetachesFromTheHostAndDropsTheLanguage() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                h.Addin.EndSetInformation(h.Addin.BeginSetInformation("VIEWMODE=TABLEVIEW\n", null, null));
                Assert.True(h.Addin.EndUnload(h.Addin.BeginUnload(null, null)));
                Assert.Equal(0, h.Addin.Language);
                Assert.Null(h.Addin.PWPOUiKernel);
                // After unloading, these events must not reach the add-in, so the profile
                // NewProject cleared in the first fact stays as set here.
                h.Kernel.UserInterface.RaiseWindowLoad("x");
                h.Kernel.NewProject();
                Assert.Equal("VIEWMODE=TABLEVIEW\n", h.Addin.ProfileInfoDataStream);
            }
        });

        [Fact]
        public void DescriptorAndMenuChangeWhenTheViewOpens() => Ui.Run(() =>
        {
            using (Harness h = new Harness(open: false))
            {
                IQuaneVelDescriptor d = h.Addin;
                Assert.Equal(Consts.CCLASSID_ADDIN, d.Id);
                Assert.Equal(QuaneVelEnumObjectTyp.enmObjectTyp_Addin, d.ObjectTyp);
                Assert.Equal(QuaneVelEnumAddinTyp.enmAddinTyp_Device, h.Addin.AddinTyp);
                QuaneVelEventMenuChangedArgs menu = null;
                h.Addin.MenuChangedEvent += (s, e) => menu = e;
                // If opening the view never raises MenuChangedEvent, menu stays null and the next
                // line throws.
                h.Open();
                Assert.Equal(QuaneVelEnumMenuTyp.enmMenuTyp_Main, menu.MenuTyp);
            }
        });

        [Fact]
        public void MessagesComeFromTheLanguageFileWithEnglishFallbacks() => Ui.Run(() =>
        {
            Harness.WithLanguage("[Errors]\n501=Knoten <%s> entfernen?\\nSicher?\n", () =>
            {
                using (Harness h = new Harness(open: false))
                {
                    clsLanguage lng = h.Addin.MainLanguage;
                    // Under 1033 no file is read: English texts keep %s, and an id with no text
                    // yields a message naming it.
                    Assert.Equal("Remove node <%s>?", modMessage.GetMessage(lng, 501));
                    Assert.StartsWith("It is not possible to remove devices", modMessage.GetMessage(lng, 502));
                    Assert.Equal("Unknown message id 7", modMessage.GetMessage(lng, 7));
                    // Selecting 1031 on the language object alone is enough; %s takes PT1, the
                    // backslash-n becomes a line break, and the harness records the text and
                    // answers Yes.
                    lng.SetLanguageLcid(1031, false);
                    Assert.Equal(QuaneVelEnumMessageReturn.Yes, modMessage.ShowMessage(lng, h.Kernel.UserInterface, 501, QuaneVelEnumMessageTypes.YesNo, "PT1"));
                    Assert.Equal("Knoten <PT1> entfernen?" + System.Environment.NewLine + "Sicher?", h.Messages.Single());
                }
            });
        });
    }
}
