/*
 * Stores parameter tree nodes in an observable collection for binding, and keeps a parallel list
 * of the same top-level nodes. The string indexer and Get search that list depth first by
 * parameter ID.
 */
using System.Collections.Generic;
using Common;
using Common.Models;
using System.Collections.ObjectModel;

namespace EltaNia.Models.Feature
{
    /// <summary>
    /// This interface contains the basic members a FnP Tree must support
    /// </summary>
    public partial interface IFnPTree : ICollection<IFnPElement>
    {
        /// <summary>
        /// FnPTree resolves the key as a parameter ID through Get.
        /// </summary>
        IFnPElement this[string name] { get; }
    }

    public class FnPTree : ObservableCollection<IFnPElement>, IFnPTree
    {
        #region Variables
        /// <summary>
        /// Mirrors the top-level elements added through FnPTree.Add, in the same order as the base
        /// collection; Get and Remove rely on it.
        /// </summary>
        private readonly List<IFnPElement> m_FnPChildElements;
        #endregion

        #region Constructor

        public FnPTree()
        {
            m_FnPChildElements = new List<IFnPElement>();
        }
        #endregion

        #region Public Properties

        public IFnPElement this[string id]
        {
            get
            {
                return this.Get(id);
            }
        }

        #endregion
        /// <summary>
        /// Checks each top-level node's Parameter.ID, and on a miss searches its children before
        /// moving to the next sibling. For example, with top nodes A(children B, C) and D,
        /// searching for "C" visits A, B, C and returns C without reaching D. Returns null if
        /// nothing matches.
        /// </summary>
        public IFnPElement Get(string parameterID)
        {
            IFnPElement retValue = null;

            foreach (var item in m_FnPChildElements)
            {

                // Every node visited must have a non-null Parameter.
                if (item.Parameter.ID == parameterID)
                {
                    retValue = item;
                    break;
                }
                else
                {
                    if (item.ChildElements != null && item.ChildElements.Count > 0)
                    {
                        retValue = Get(item, parameterID);
                        if (retValue != null)
                        {
                            break;
                        }
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// The same depth-first search, limited to fnpItemArg's descendants;
        /// fnpItemArg.ChildElements must be non-null for the foreach.
        /// </summary>
        public IFnPElement Get(IFnPElement fnpItemArg, string parameterID)
        {
            IFnPElement retValue = null;

            foreach (var item in fnpItemArg.ChildElements)
            {

                if (item.Parameter.ID == parameterID)
                {
                    retValue = item;
                    break;
                }
                else
                {
                    if (item.ChildElements != null && item.ChildElements.Count > 0)
                    {
                        retValue = Get(item, parameterID);
                        if (retValue != null)
                        {
                            break;
                        }
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Hides rather than overrides the base Add, so only calls made through an FnPTree
        /// reference also record the element in the list that Get searches.
        /// </summary>
        public new void Add(IFnPElement element)
        {
            if (m_FnPChildElements != null)
            {
                m_FnPChildElements.Add(element);
                base.Add(element);
            }
        }

        public void Remove(string parameterID)
        {
            // Removes only top-level nodes, using the list index as the collection index. An
            // unknown ID gives index -1, which the base RemoveItem rejects by throwing before the
            // list is changed.
            base.RemoveItem(m_FnPChildElements.FindIndex(e => e.Parameter.ID == parameterID));
            m_FnPChildElements.Remove(m_FnPChildElements.Find(e => e.Parameter.ID == parameterID));
        }
    }
}
