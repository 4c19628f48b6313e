/*
 * Gives a list item view model a selected state and a display position, and lets the selection be
 * vetoed beforehand. A caller can ask CanSelectionChangedTo, which consults the overridable
 * OnCanSelectionChangedTo hook and then each PreviewSelectionChanged subscriber. Setting
 * IsSelected stores the value, runs the OnIsSelectedChanged hook and raises IsSelectedChanged.
 */
using System;
using System.Runtime.CompilerServices;
using Common;

namespace Applications.Core
{
    public class CollectionItemViewModel : ViewModel, ICollectionItemViewModel
    {
        /// <summary>
        /// Starting with an empty delegate lets the event be raised without a null check.
        /// </summary>
        public event EventHandler IsSelectedChanged = delegate { };

        public event EventHandler<PreviewSelectionChangeEventArgs> PreviewSelectionChanged = delegate { };

        public bool IsSelected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => isSelected;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The hook and event below run on every assignment, whether or not the value
                // actually changed.
                SetPropertyValue(ref isSelected, value);

                // Exceptions from the override or any subscriber are logged and swallowed, so a
                // failing handler does not escape the setter.
                try
                {
                    OnIsSelectedChanged(isSelected);

                    IsSelectedChanged(this, new EventArgs());
                }

                catch (Exception e) { MsgLogger.Instance.Log(e); }
            }
        }

        public int DisplayOrder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => displayOrder;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetPropertyValue(ref displayOrder, value);
        }

        #region private variables

        bool isSelected;

        int displayOrder;

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool OnCanSelectionChangedTo(bool proposedIsSelectedValue) => true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanSelectionChangedTo(bool proposedIsSelectedValue)
        {
            // The subclass hook decides first; if it refuses, no subscriber is asked.
            bool canSet = OnCanSelectionChangedTo(proposedIsSelectedValue);

            if (canSet)
            {
                var psce = new PreviewSelectionChangeEventArgs();

                // Subscribers run in order until one sets Handled; later ones are skipped, and any
                // Handled result vetoes the change.
                foreach (Delegate d in PreviewSelectionChanged.GetInvocationList())
                {
                    if (psce.Handled)
                    {
                        break;
                    }

                    if (d is EventHandler<PreviewSelectionChangeEventArgs> evst)
                    {
                        evst(this, psce);
                    }
                }

                canSet = !psce.Handled;
            }

            return canSet;
        }
    }
}
