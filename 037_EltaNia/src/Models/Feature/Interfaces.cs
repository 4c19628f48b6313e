/*
 * Declares the node and tree contracts for feature-and-parameter data. Each element exposes its
 * parameter, values, lock and visibility state and a settable child list. The tree is a
 * change-notifying collection that also finds and removes elements by parameter ID.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using BaseServices.Models;

namespace EltaNia.Models.Feature
{
    public interface IFnPElement : INotifyPropertyChanged
    {
        bool IsFeature { get; }
        bool Adjustable { get; }
        bool DisplayECMValue { get; }
        string ECMValue { get; }
        IParameter Parameter { get; }
        List<IFnPElement> ChildElements { set; get; }
        bool IsLocked { get; }
        string ToolTip { get; }
        string OriginalValue { get; }
        bool IsVisible { get; }
        string FullPath { get; }
        bool CanExpand { get; }
        event ParameterValueChangeHandler ValueValidating;
        /// <summary>
        /// Expansion and selection are tracked separately for the main view and the right pane, so
        /// each pane has its own writable flag.
        /// </summary>
        bool IsExpanded { set; get; }
        bool IsExpandedRightPane { set; get; }
        bool IsSelectedRightPane { set; get; }

    }

    public partial interface IFnPTree : ICollection<IFnPElement>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// This has the same signature as ICollection&lt;T&gt;.Add, so one public Add
        /// implementation serves both interfaces.
        /// </summary>
        void Add(IFnPElement element);
        IFnPElement Get(string parameterID);
        void Remove(string parameterID);
    }



}
