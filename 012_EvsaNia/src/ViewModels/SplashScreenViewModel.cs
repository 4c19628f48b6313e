using System;
using System.Collections.ObjectModel;
using System.Linq;
using Applications.Core;
using Applications.Core.DataModel;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents a view model for a progress dialog.
    /// </summary>
    public class SplashScreenViewModel : ViewModel
    {
        private string _className = typeof(SplashScreenViewModel).Name;
        /// <summary>
        /// -1 means no step has started, so the first MoveNext lands on index 0.
        /// </summary>
        private int _currentStepIndex = -1;
        private ProgressStepViewModel _currentStep = null;

        /// <summary>
        /// Gets the current step in the progress sequence.
        /// </summary>
        public ProgressStepViewModel CurrentStep
        {
            get
            {
                return _currentStep;
            }
            set
            {
                SetPropertyValue<ProgressStepViewModel>(ref _currentStep, value, true, "CurrentStep");
            }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SplashScreenViewModel"/> class.
        /// </summary>
        public SplashScreenViewModel()
        {
            this.ProgressSteps = new ObservableCollection<ProgressStepViewModel>();
        }

        /// <summary>
        /// Gets the collection of progress steps for presentation.
        /// </summary>
        public ObservableCollection<ProgressStepViewModel> ProgressSteps
        {
            get;
            private set;
        }

        /// <summary>
        /// Loads steps to have their progress visualized.
        /// </summary>
        /// <param name="steps">The steps to load.</param>
        public void LoadSteps(ObservableCollection<ProgressStepViewModel> steps)
        {
            string methodName = "LoadSteps";

            // Only the entry message is guarded by the level check; the exit message is always
            // written.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, methodName), LogLevel.Debug);
            }

            this.ProgressSteps.Clear();
            foreach(ProgressStepViewModel step in steps)
            {
                this.ProgressSteps.Add(step);
            }

            _currentStepIndex = -1;
            this.CurrentStep = null;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, methodName), LogLevel.Debug);
        }

        /// <summary>
        /// Shows the busy signal for the current step and increments to the next step.
        /// </summary>
        public void MoveNext()
        {
            string methodName = "MoveNext";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, methodName), LogLevel.Debug);

            // Runs through the dispatcher because it changes bound properties and may be called
            // from a startup worker thread.
            TryInvokeActiveDispatcher(() =>
                {
                    // The index keeps climbing past the end, so calls after the last step leave
                    // CurrentStep on the last step.
                    _currentStepIndex++;
                    if (_currentStepIndex >= 0 && _currentStepIndex < this.ProgressSteps.Count)
                    {
                        this.CurrentStep = this.ProgressSteps[_currentStepIndex];

                        // Determinate steps are pushed their own progress and text again so the
                        // view shows their current values when they become active.
                        if (!this.CurrentStep.Data.IsProgressIndeterminate)
                        {
                            this.CurrentStep.Data.Update(this.CurrentStep.Data.Progress, this.CurrentStep.Data.Text);
                        }
                    }
                }
            );
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, methodName), LogLevel.Debug);
        }
    }
}
