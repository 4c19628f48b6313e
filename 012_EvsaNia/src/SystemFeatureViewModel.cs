/*
 * Base view model for system feature tabs, offering a modeless busy indicator and column sorting
 * for a sortable collection view. ShowDelayIndicator creates a dialog through a
 * ZenvivanDialogService, either found in the service locator or created on first use, and keeps
 * the dialog so CloseDelayIndicator can close it later. ApplySort remembers the last sorted column
 * and direction, so repeated requests on the same column flip the order. It applies a custom
 * string comparer when SortView is a ListCollectionView.
 */
using Applications.Core;
using EvsaNia.Behaviors;
using EvsaNia.ViewModels;
using BaseServices.Services;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace EvsaNia
{
    public class SystemFeatureViewModel : CollectionItemViewModel, ISortableCollectionViewModel
    {
        #region Implementation of ISortableCollectionViewModel
        /// <summary>
        /// Getter-only and never assigned here, so it is null in this class unless a subclass
        /// overrides it; ApplySort does nothing while it is null.
        /// </summary>
        public virtual ICollectionView SortView { get; }
        #endregion

        #region ISortableCollectionViewModel Properties
        private ZenvivanDialogService _dialogService;
        /// <summary>
        /// Holds only the dialog from the latest ShowDelayIndicator call; each call replaces the
        /// reference.
        /// </summary>
        private IDialog _currentDialog;
        /// <summary>
        /// Column and direction of the last ApplySort call, used to decide whether the next call
        /// toggles or restarts at ascending.
        /// </summary>
        private string _currentSortColumn;
        private ListSortDirection _currentSortDirection;
        #endregion

        private string _className = "SystemFeatureViewModel";

        public SystemFeatureViewModel()
        {
            string methodName = "SystemFeatureViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName), LogLevel.Trace);
            IDialogService dialogSrvc = null;
            // Only the ZenvivanDialogService implementation is kept; another registered dialog
            // service is ignored and one is created on first use instead.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out dialogSrvc))
            {
                ZenvivanDialogService dialogSev = dialogSrvc as ZenvivanDialogService;
                if (dialogSev != null)
                {
                    _dialogService = dialogSev;                
                }
            }            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }

        #region Method Overrides
        /// <summary>
        /// Closes the dialog from the latest ShowDelayIndicator call; does nothing if none was
        /// shown.
        /// </summary>
        public void CloseDelayIndicator()
        {
            if (_currentDialog != null)
            {
                _currentDialog.Close();
            }
        }

        public void ShowDelayIndicator(string title, string msg)
        {
            string methodName = "ShowDelayIndicator";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var parameters = new List<Argument>()
                {
                    new Argument(){ Name="title", Value=title, Type="string" },
                    new Argument(){ Name="msg", Value=msg, Type="string" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, parameters), LogLevel.Trace);
            }

            // Creates a dialog service on first use when the constructor found none of the
            // ZenvivanDialogService type.
            if (_dialogService == null)
            {
                _dialogService = new ZenvivanDialogService();
            }
            IDialogContext delayIndicatorContext = null;
            // Built with an empty message, which is then replaced by msg; the indeterminate flag
            // shows a progress bar with no percentage.
            delayIndicatorContext = new InderterminateDeterminateViewModel("", MessageType.Alert, DialogResult.NA);
            ((InderterminateDeterminateViewModel)delayIndicatorContext).DialogTitle = title;
            ((InderterminateDeterminateViewModel)delayIndicatorContext).Message = msg;
            ((InderterminateDeterminateViewModel)delayIndicatorContext).HasWindowChrome = false;
            ((InderterminateDeterminateViewModel)delayIndicatorContext).IsIndeterminateProperty = true;

            _currentDialog = _dialogService.CreateDialog(delayIndicatorContext);
            // Show returns at once, so the caller goes on working and must call
            // CloseDelayIndicator to remove the indicator.
            _currentDialog.Show();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }

        #region ISortableCollectionViewModel Functions
        /// <summary>
        /// Calling with "Name", "Name", "Date" sorts Name ascending, then Name descending, then
        /// Date ascending. Null or empty names and a null SortView are ignored.
        /// </summary>
        public void ApplySort(string columnName)
        {
            if ((SortView != null)
                && (!string.IsNullOrEmpty(columnName)))
            {
                if (_currentSortColumn == columnName)
                {
                    _currentSortDirection = _currentSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }
                else
                {
                    _currentSortColumn = columnName;
                    _currentSortDirection = ListSortDirection.Ascending;
                }
                var listCollView = SortView as ListCollectionView;
                if (listCollView != null)
                {                    
                    // Only a ListCollectionView takes a CustomSort; for other views the column and
                    // direction are still recorded but nothing is re-sorted.
                    listCollView.CustomSort = new StringComparing(columnName, _currentSortDirection);                    
                    listCollView.SortDescriptions.Clear();
                }
            }
        } 
        #endregion
        #endregion
    }

}
