/*
 * Drives a multi-step dashboard tutorial inside the secondary modal. On navigation it builds the
 * translated step list, three fixed entries plus a VPN entry unless the VPN module is customized
 * as hidden. It then builds a parallel list of StepItem markers for the progress indicator.
 * TutorialStep indexes the list, and UpdateDisplayedContent copies that entry's texts and image
 * into bindable properties after every move. Next and Back walk the index and, at the ends, hand
 * off to the dashboard or the welcome view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Extensions.Logging;
using PelvaZo.Core.Events;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using PelvaZo.Services.Enums;
using System.Linq;
using PelvaZo.Events;

namespace PelvaZo.ViewModels
{
    public class TutorialStepsViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IAmplitudeService _amplitudeService;
        private readonly ICustomizationService _customizationService;
        private DelegateCommand<string> _nextStepCommand;
        private DelegateCommand<string> _backCommand;
        private DelegateCommand<string> _closeCommand;
        /// <summary>
        /// Empty until OnNavigatedTo fills it; UpdateDisplayedContent indexes it, so it must be
        /// built first.
        /// </summary>
        private List<TutorialItem> _tutorialItems = new();
        private List<StepItem> _stepItems = new();
        /// <summary>
        /// Zero-based index into _tutorialItems, kept between 0 and Count - 1 because Next stops at
        /// the last step and Back stops at zero.
        /// </summary>
        private int _tutorialStep = 0;
        private string _title;
        private string _description;
        private object _image;
        private bool _isLastStep;

        public TutorialStepsViewModel(
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            IAmplitudeService amplitudeService,
            ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _amplitudeService = amplitudeService;
            _customizationService = customizationService;
        }

        public DelegateCommand<string> NextStepCommand
            => _nextStepCommand ?? (_nextStepCommand = new DelegateCommand<string>(OnNextStepCommand));

        public DelegateCommand<string> BackCommand
            => _backCommand ?? (_backCommand = new DelegateCommand<string>(OnBackCommand));

        public DelegateCommand<string> CloseCommand
            => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

        public bool KeepAlive { get; } = false;

        public int TutorialStep
        {
            get => _tutorialStep;
            set => SetProperty(ref _tutorialStep, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public object Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        public List<StepItem> StepItems
        {
            get => _stepItems;
            set => SetProperty(ref _stepItems, value);
        }

        public bool IsLastStep
        {
            get => _isLastStep;
            set => SetProperty(ref _isLastStep, value);
        }

        /// <summary>
        /// Order matters: the items must exist before the step markers and the displayed content
        /// read them. TutorialStep is not reset here; a fresh instance starts at 0, and KeepAlive
        /// is false.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _tutorialItems = CreateTutorialItems();
            StepItems = CreateStepItems(_tutorialItems);
            UpdateDisplayedContent();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnNextStepCommand(string automationId)
        {
            // On the last step Next acts as Finish: it closes the modal and asks the main region
            // to show the dashboard, with no analytics event, unlike Close.
            if (IsLastStep)
            {
                _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
                _eventAggregator.GetEvent<MainContentRegionNavigationRequested>()
                          .Publish(IMainContentRegionNavigationParams.Dashboard);
            }
            else
            {
                TutorialStep++;
                UpdateDisplayedContent();
            }
        }

        private void OnBackCommand(string automationId)
        {
            // Back from the first step returns the modal region to the welcome view instead of
            // going below index 0.
            if (TutorialStep == 0)
            {
                _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "WelcomeTutorialView");
            }
            else
            {
                TutorialStep--;
                UpdateDisplayedContent();
            }
        }

        private void OnCloseCommand(string automationId)
        {
            _amplitudeService.AddEvent("Close DashboardTutorial", null);
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void UpdateDisplayedContent()
        {
            // The list always holds at least the three fixed entries, and the Next and Back guards
            // keep the index in range, so this lookup does not go past the end.
            var step = _tutorialItems[TutorialStep];
            Title = step.Title;
            Description = step.Description;
            // The image is looked up by resource key in the application's resources; with no
            // current Application the null-conditional chain yields null instead of throwing.
            Image = Application.Current?.Resources?[step.ImageKey];
            // With four entries, step 3 sets this to true, which changes what Next does.
            IsLastStep = TutorialStep == _tutorialItems.Count - 1;
        }

        /// <summary>
        /// Texts are fetched through TranslationService when the list is built, so they reflect the
        /// language active at navigation time.
        /// </summary>
        private List<TutorialItem> CreateTutorialItems()
        {
            var tutorialList = new List<TutorialItem>()
            {
                new TutorialItem()
                {
                    ItemName = TranslationService.GetValue("Scanner"),
                    Title = TranslationService.GetValue("ScanYourDevice"),
                    Description = TranslationService.GetValue("ScanYourDeviceDesc"),
                    ImageKey = "MB5.Images.Tutorial.Scanner"
                },
                new TutorialItem()
                {
                    ItemName = TranslationService.GetValue("TrustedAdvisor"),
                    Title = TranslationService.GetValue("TrustedAdvisor"),
                    Description = TranslationService.GetValue("SATutorialDesc"),
                    ImageKey = "MB5.Images.Tutorial.TrustedAdvisor"
                },
                new TutorialItem()
                {
                    ItemName = TranslationService.GetValue("MySubscription"),
                    Title = TranslationService.GetValue("ManageYourSubscription"),
                    Description = TranslationService.GetValue("ManageYourSubscriptionDesc"),
                    ImageKey = "MB5.Images.Tutorial.MySubscription"
                }
            };

            // When the VPN module's customizations include Hide, the VPN step is left out, giving
            // three steps; otherwise it is inserted at index 2, so the order becomes Scanner,
            // TrustedAdvisor, VPN, MySubscription.
            if (!(_customizationService.GetCustomizations(CustomizableModule.Vpn).Contains(CustomizationType.Hide)))
            {
                tutorialList.Insert(2, new TutorialItem()
                {
                    ItemName = TranslationService.GetValue("VPN"),
                    Title = TranslationService.GetValue("UsingYourVPN"),
                    Description = TranslationService.GetValue("UsingYourVPNDesc"),
                    ImageKey = "MB5.Images.Tutorial.VPN"
                });
            }

            return tutorialList;
        }

        /// <summary>
        /// One marker per tutorial entry: Ordinal is the zero-based index matching TutorialStep and
        /// DisplayNumber is one-based. Four entries give ordinals 0 to 3 shown as 1 to 4, with
        /// IsFirst only on 0 and IsLast only on 3. An empty list yields no markers, since lastStep
        /// is -1.
        /// </summary>
        private List<StepItem> CreateStepItems(List<TutorialItem> tutorialItems)
        {
            var lastStep = tutorialItems.Count - 1;
            var stepItems = new List<StepItem>();

            for (var i = 0; i <= lastStep; i++)
            {
                stepItems.Add(new StepItem()
                {
                    ItemName = tutorialItems[i].ItemName,
                    Ordinal = i,
                    DisplayNumber = i + 1,
                    IsFirst = i == 0,
                    IsLast = i == lastStep
                });
            }

            return stepItems;
        }
    }
}
