/*
 * Drives protection and allow-list view models resolved from a fresh TestContainer in each test,
 * and checks them against the engine services in the same container. The tests cover real-time
 * protection for free users, release of a closed page, rules for protected applications,
 * allow-list add, edit, remove and clear, engine reports arriving off the UI thread, Save
 * enabling, and the tamper-protection password gate. Dialog answers come from an AnsweringDialogs
 * set before each command runs. Modals are caught by subscribing to DisplaySecondaryModalEvent
 * before the command that publishes them. Tests that need a current SynchronizationContext set one
 * on the test thread first.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Draberia.Protection.Interop;
using PelvaZo.Core.Enums;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using PelvaZo.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Tests
{
    public class ProtectionAndAllowListTests
    {
        /// <summary>
        /// The parameters may be null, as in plain navigations. The view name is fixed because only
        /// the parameters vary between tests.
        /// </summary>
        private static NavigationContext Navigation(NavigationParameters parameters = null) => new(null, "View", parameters);

        private static void Save(dynamic page, string resource, NavigationParameters parameters = null)
        {
            page.OnNavigatedTo(Navigation(parameters));
            page.Resource = resource;
            page.SaveCommand.Execute("buttonSave");
        }

        [Fact]
        public void RealTimeProtectionFollowsTheEngineAndSendsFreeUsersToTheUpsell()
        {
            using var container = new TestContainer();
            var modals = new List<ISecondaryModalEventPayload>();
            container.Resolve<IEventAggregator>().GetEvent<DisplaySecondaryModalEvent>().Subscribe(modals.Add);
            var page = container.Resolve<RealTimeProtectionViewModel>();
            var settings = container.Resolve<ProtectionSettingsViewModel>();
            // The page is navigated before the PropertyChanged handler is attached, so
            // notifications raised during navigation are not counted in raised.
            page.OnNavigatedTo(Navigation());
            var raised = new List<string>();
            page.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

            // The engine in the container behaves as a free one and refuses the start, so the
            // page's state must be left exactly as navigation set it.
            container.Resolve<IARWService>().StartProtection();

            Assert.Empty(raised); // the free engine refuses the start: nothing changes
            Assert.Equal(RtpStatus.Unlicensed, page.Status);
            Assert.True(page.IsFree);
            Assert.False(settings.RansomwareProtection || settings.MalwareProtection || settings.WebProtection || settings.ExploitProtection);
            Assert.Equal("PremiumOnly", settings.AutomationIdAppendString);

            // Each of the two premium-only commands publishes one upgrade modal, which gives a
            // count of 2, and each modal's parameters mark the feature as premium.
            settings.PremiumUpsellCommand.Execute("toggleMalwareProtection");
            settings.ConfigureProtectedAppsCommand.Execute("buttonProtectedApps");
            Assert.Equal(2, modals.Count);
            Assert.All(modals, m => Assert.Equal(SecondaryModalType.UpgradePremiumModal, m.ModalType));
            Assert.All(modals, m => Assert.True(m.NavigationParameters.GetValue<bool>("isPremiumFeature")));
        }

        [Fact]
        public void AClosedRealTimeProtectionPageIsLetGo()
        {
            using var container = new TestContainer();
            var closed = OpenAndClose(container);
            // The page is only reachable through the weak reference, so a full collection followed
            // by waiting for finalizers should reclaim it unless a service still references it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(closed.IsAlive); // the services the page listened to no longer hold it
        }

        /// <summary>
        /// NoInlining keeps the page local in a frame of its own. Once that frame returns, the test
        /// method's frame holds no strong reference to the page that could keep it alive during the
        /// collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference OpenAndClose(TestContainer container)
        {
            var page = container.Resolve<RealTimeProtectionViewModel>();
            page.OnNavigatedTo(Navigation());
            // OnNavigatedFrom is where the page is expected to let go of the services it
            // subscribed to in OnNavigatedTo. A null context is passed because the test reads
            // nothing from it.
            page.OnNavigatedFrom(null);
            return new WeakReference(page);
        }

        [Fact]
        public void ProtectingAnApplicationNeedsBothFieldsAndRefusesOneAlreadyProtected()
        {
            var dialogs = new AnsweringDialogs { Answer = ButtonResult.OK };
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(dialogs));
            var existing = new ProtectedApplicationDataModel { Id = "1", ApplicationName = "Editor", FileName = "editor.exe" };
            var viewer = new ProtectedApplicationDataModel { Id = "3", ApplicationName = "Viewer", FileName = "viewer.exe", Protected = true };
            // Each call resolves a new page and navigates it with the same two user applications:
            // Editor and the already protected Viewer. Every page is therefore checked against the
            // same existing entries.
            ProtectApplicationViewModel Open(ProtectedApplicationDataModel application, bool editMode = false)
            {
                var page = container.Resolve<ProtectApplicationViewModel>();
                page.OnNavigatedTo(Navigation(new NavigationParameters
                {
                    { "protectedApplication", application },
                    { "userApplications", new ObservableCollection<ProtectedApplicationDataModel> { existing, viewer } },
                    { "defaultApplications", new ObservableCollection<ProtectedApplicationDataModel>() },
                    { "hiddenApplications", new List<ProtectedApp>() },
                    { "editMode", editMode }
                }));
                return page;
            }
            // A default model has neither name nor file, so Add starts disabled.
            Assert.False(Open(new ProtectedApplicationDataModel()).AddEnabled); // a new application: no name or file yet
            var page = Open(new ProtectedApplicationDataModel { Id = "2", ApplicationName = "", FileName = "" });
            Assert.False(page.AddEnabled);

            page.ApplicationName = "Another editor";
            page.ApplicationFile = "EDITOR.exe";
            Assert.True(page.AddEnabled);
            page.ConfirmCommand.Execute("buttonAdd");

            // A refused application shows exactly one SimpleDialog, identified by its automation
            // id. The OK answer only closes it.
            var (name, parameters) = Assert.Single(dialogs.Shown);
            Assert.Equal("SimpleDialog", name);
            Assert.Equal("dialogApplicationAlreadyProtected", parameters.GetValue<string>("automationID"));

            // An application edited onto another one's file is refused the same way, and its entry is left as the engine keeps it.
            var edit = Open(viewer, editMode: true);
            edit.ApplicationFile = "editor.exe";
            edit.ConfirmCommand.Execute("buttonSave");
            Assert.Equal(2, dialogs.Shown.Count);
            // Viewer's own model still holds its name and file after the refused edit, so the page
            // does not write the change into the model it was given.
            Assert.Equal(("Viewer", "viewer.exe"), (viewer.ApplicationName, viewer.FileName));
        }

        [Fact]
        public void AllowListAddsEachTypeEditsRemovesAndClearsAfterConfirmation()
        {
            // The list view model runs on the test thread with a plain SynchronizationContext as
            // current. The base class's Send runs callbacks inline on the calling thread.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var dialogs = new AnsweringDialogs { Answer = ButtonResult.Yes };
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(dialogs));
            var modals = new List<ISecondaryModalEventPayload>();
            container.Resolve<IEventAggregator>().GetEvent<DisplaySecondaryModalEvent>().Subscribe(modals.Add);
            var list = container.Resolve<AllowListViewModel>();
            list.OnNavigatedTo(Navigation());

            // The type page navigates to the add views (WPF), whose auto-wired view models are driven here.
            var folder = Directory.CreateTempSubdirectory("allow").FullName;
            Save(container.Resolve<AllowList_AddFileOrFolderViewModel>(), folder);
            Save(container.Resolve<AllowList_AddApplicationViewModel>(), @"C:\Tools\tool.exe");
            Save(container.Resolve<AllowList_AddWebsiteViewModel>(), "example.com");
            Save(container.Resolve<AllowList_AddPreviouslyDetectedExploitViewModel>(), "CVE-2024-0001");

            // Rows appear in the order the four entries were saved, one row for each exclusion
            // type.
            Assert.Equal(new[] { CommonExclusionType.FileFolder, CommonExclusionType.Application, CommonExclusionType.Domain, CommonExclusionType.Exploit },
                list.AllowList.Select(row => row.Type));
            // One folder entry produces a single row with two children, RTP and then Scanner. The
            // scanner stores it as a FOLDER exclusion.
            Assert.Equal(new[] { ProtectionControllerType.RTP, ProtectionControllerType.Scanner }, list.AllowList[0].Children.Select(c => c.ControllerType));
            Assert.Equal(_ScanExclusionType.FOLDER, container.Resolve<IScannerController>().GetExclusionList().Single().ExclusionType);
            // The application and the website both go to the web-protection service, which gives a
            // count of 2. The exploit id goes only to the exploit service.
            Assert.Equal(2, container.Resolve<IMWACService>().GetExclusionList().Count());
            Assert.Equal("CVE-2024-0001", container.Resolve<IAEService>().GetExclusionList().Single().Path);

            // Row 2 is the website. Editing it publishes an edit modal, and that modal's
            // parameters are then fed to the website add page.
            list.EditItemCommand.Execute(list.AllowList[2]);
            Assert.Equal(SecondaryModalType.AllowList_EditIpDomainExclusion, modals.Single().ModalType);
            Save(container.Resolve<AllowList_AddWebsiteViewModel>(), "10.0.0.1", modals.Single().NavigationParameters);
            Assert.Equal(("10.0.0.1", CommonExclusionType.Ip), (list.AllowList[2].Location, list.AllowList[2].Type));

            // Deleting the exploit row removes the entry from its engine as well as from the list,
            // leaving 3 rows.
            list.DeleteItemCommand.Execute(list.AllowList[3]);
            Assert.Empty(container.Resolve<IAEService>().GetExclusionList());
            Assert.Equal(3, list.AllowList.Count);

            // A No answer to the confirmation leaves every row in place. Only Yes clears the list
            // and the real-time exclusions.
            dialogs.Answer = ButtonResult.No;
            list.DeleteAllCommand.Execute("buttonDeleteAll");
            Assert.Equal(3, list.AllowList.Count);
            dialogs.Answer = ButtonResult.Yes;
            list.DeleteAllCommand.Execute("buttonDeleteAll");
            Assert.Empty(list.AllowList);
            Assert.Empty(container.Resolve<IRTPService>().GetExclusionList());
            Directory.Delete(folder);
        }

        [Fact]
        public void EditingAGroupedExclusionUpdatesItsRow()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            using var container = new TestContainer();
            var list = container.Resolve<AllowListViewModel>();
            list.OnNavigatedTo(Navigation());
            var file = Path.Combine(Path.GetTempPath(), "allow-grouped.txt");
            // The file path is used as text only, and the saved entry makes the single row.
            Save(container.Resolve<AllowList_AddFileOrFolderViewModel>(), file);

            // The scanner entry sits under the real-time entry of the same path; retyping it updates it there.
            container.Resolve<IScannerController>().AddScanExclusion(_ScanExclusionType.Exclusion_Md5, file);

            var scanner = list.AllowList.Single().Children.Single(c => c.ControllerType == ProtectionControllerType.Scanner);
            Assert.Equal(file, scanner.Location);

            // So does an application entry of the same path, updated in web protection.
            Save(container.Resolve<AllowList_AddApplicationViewModel>(), file);
            // application is the child object itself, so the assertion after UpdateExclusion shows
            // that the row's child is changed in place rather than replaced.
            var application = list.AllowList.Single().Children.Single(c => c.ControllerType == ProtectionControllerType.MWAC);
            container.Resolve<IMWACService>().UpdateExclusion(application.ID, _MwacExclusionType.File, file + ".bak");
            Assert.Equal(file + ".bak", application.Location);
        }

        /// <summary>A UI thread that is busy while it runs what is sent to it.</summary>
        private sealed class BusyUiContext : SynchronizationContext
        {
            public object Busy { get; } = new();

            public override void Send(SendOrPostCallback d, object state)
            {
                lock (Busy)
                {
                    d(state);
                }
            }
        }

        [Fact]
        public void AnExclusionRemovedOffTheUiThreadLeavesTheRowsToTheUiThread()
        {
            var ui = new BusyUiContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            using var container = new TestContainer();
            var list = container.Resolve<AllowListViewModel>();
            list.OnNavigatedTo(Navigation());
            var folder = Directory.CreateTempSubdirectory("allow").FullName;
            // Saving the folder gives one row with RTP and Scanner children. Its Scanner child's
            // ID is then removed from the engine's side.
            Save(container.Resolve<AllowList_AddFileOrFolderViewModel>(), folder);
            var row = list.AllowList.Single();
            var scanner = container.Resolve<IScannerController>();
            var id = row.Children.Single(c => c.ControllerType == ProtectionControllerType.Scanner).ID;

            // The engine reports the removal on its own thread while the UI thread is busy: the row waits for it.
            Task removal;
            // While the test thread holds Busy, the engine's removal runs on a pool thread, and
            // its report to the rows goes through the UI context's Send and blocks there. After
            // 500 ms the removal has still not finished, and the row still has both children.
            lock (ui.Busy)
            {
                removal = Task.Run(() => scanner.RemoveScanExclusion(id));
                Assert.False(removal.Wait(500));
                Assert.Equal(2, row.Children.Count);
            }
            // Releasing the lock lets the queued Send run, so the removal completes and only the
            // RTP child is left.
            removal.Wait();
            Assert.Equal(ProtectionControllerType.RTP, list.AllowList.Single().Children.Single().ControllerType);
            Directory.Delete(folder);
        }

        [Fact]
        public void AddPagesKeepSaveDisabledWhileTheEntryIsEmpty()
        {
            using var container = new TestContainer();
            // All four add pages share SaveCommand and Resource, and dynamic lets one loop check
            // each of them. Save is disabled at first, enabled for a non-empty resource, and
            // disabled again once the resource is empty.
            foreach (dynamic page in new object[] { container.Resolve<AllowList_AddFileOrFolderViewModel>(), container.Resolve<AllowList_AddApplicationViewModel>(),
                container.Resolve<AllowList_AddWebsiteViewModel>(), container.Resolve<AllowList_AddPreviouslyDetectedExploitViewModel>() })
            {
                Assert.False(page.SaveCommand.CanExecute("buttonSave"));
                page.Resource = "example.com";
                Assert.True(page.SaveCommand.CanExecute("buttonSave"));
                page.Resource = string.Empty;
                Assert.False(page.SaveCommand.CanExecute("buttonSave"));
            }
        }

        [Fact]
        public void TamperProtectedAreasAskForThePasswordBeforeOpening()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var dialogs = new AnsweringDialogs { Answer = ButtonResult.Cancel };
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(dialogs));
            var policies = container.Resolve<IPoliciesService>();
            // ProtectedAreas is a bit mask: the allow list and preferences hardening are combined
            // with bitwise OR and stored as uint.
            policies.ProtectedAreas = (uint)(TamperProtectionArea.AllowList | TamperProtectionArea.PreferencesHardening);
            policies.Password = "secret";
            policies.RestrictAccess = true;
            // ProtectionActivationDateTime is static on TamperProtectionUtils. The finally block
            // resets the tamper-protection configuration so these settings do not reach later
            // tests.
            TamperProtectionUtils.ProtectionActivationDateTime = DateTime.MinValue;
            var events = container.Resolve<IEventAggregator>();
            var opened = new List<object>();
            events.GetEvent<DisplayPrimaryModalEvent>().Subscribe(opened.Add);
            // Main-content navigation is recorded too, so a command that navigates instead of
            // opening a modal would still be caught.
            events.GetEvent<PelvaZo.Core.Events.MainContentRegionNavigationRequested>().Subscribe(opened.Add);
            var scanSettings = container.Resolve<ScanAndDetectionsSettingsViewModel>();
            try
            {
                // With the Cancel answer, neither command opens anything, and each shows its own
                // password dialog, which makes 2.
                scanSettings.ConfigureAllowListCommand.Execute();
                container.Resolve<RealTimeProtectionViewModel>().SettingsCommand.Execute("buttonSettings");
                Assert.Empty(opened);
                Assert.Equal(2, dialogs.Shown.Count(d => d.Name == "TamperProtectionPasswordDialog"));

                // Once the password dialog answers OK, the allow-list command opens exactly one
                // primary modal of type AllowList.
                dialogs.Answer = ButtonResult.OK;
                scanSettings.ConfigureAllowListCommand.Execute();
                Assert.Equal(PrimaryModalType.AllowList, Assert.IsAssignableFrom<IPrimaryModalEventPayload>(Assert.Single(opened)).ModalType);
            }
            finally
            {
                TamperProtectionUtils.ResetTamperProtectionConfig(policies);
            }
        }
    }
}
