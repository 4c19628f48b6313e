/*
 * Wraps a BP74ENode as a display row and mirrors the node's IsDetected into its own observable
 * IsNodeDetected, moving its change subscription whenever the node is replaced.
 */
using System.ComponentModel;
using Applications.Core;

namespace BraviMex.Models
{
    public class BP74ENodeRow : ObservableObject
    {
        private BP74ENode node;
        public BP74ENode Node
        {
            get => node;
            internal set
            {
                var prevDetectedState = false;
                // Detach from the old node first, so a replaced node can no longer push its
                // detection state into this row.
                if (node != null) { node.PropertyChanged -= onNodePropertyChanged; }
                SetPropertyValue(ref node, value);
                if (node != null)
                {
                    prevDetectedState = node.IsDetected;
                    OnNodeChange();
                    node.PropertyChanged += onNodePropertyChanged;
                }
                // With a null node the row reads as not detected; otherwise it starts from the new
                // node's current IsDetected, and later changes arrive through
                // onNodePropertyChanged.
                IsNodeDetected = prevDetectedState;
            }
        }

        /// <summary>
        /// Hook for subclasses, called after a non-null node is stored and before its events are
        /// subscribed.
        /// </summary>
        protected virtual void OnNodeChange()
        {
        }

        private bool isNodeDetected;
        public bool IsNodeDetected
        {
            get => isNodeDetected;
            private set => SetPropertyValue(ref isNodeDetected, value);
        }

        /// <summary>
        /// Only IsDetected is forwarded; other node property changes are ignored.
        /// </summary>
        private void onNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDetected":
                    IsNodeDetected = this.Node.IsDetected;
                    break;
            }
        }
    }
}
