using System;
using Applications.Core;
using Common;

namespace Applications.Core
{
    /// <summary>
    /// Represents the header part of <seealso cref="TabMenuItemViewModel"/>.<br/>
    /// A <see>TabMenu</see> control works only with items derived from class <see cref="TabMenuItemViewModel"/>.
    /// </summary>
    public class TabMenuHeaderViewModel : CollectionItemViewModel
    {
        /// <summary>
        /// Caption text to be shown on a <seealso cref="TabMenu"/> control.
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                // Raised under the property's own name, the one a binding to Header.Text listens
                // for, so a tab's caption follows a change of language.
                this.SetPropertyValue(ref this.text, value, true, nameof(this.Text));
            }
        }

        /// <summary>
        /// Unicode string that represents an icon corresponding to the tab header button.
        /// </summary>
        public string IconText
        {
            get
            {
                return this.iconText;
            }

            set
            {
                this.SetPropertyValue(ref this.iconText, value, true, $"{nameof(TabMenuHeaderViewModel)}.{nameof(this.IconText)}");
            }
        }

        public Uri ImageUri
        {
            get
            {
                return this.imageUri;
            }

            set
            {
                this.SetPropertyValue(ref this.imageUri, value, true, $"{nameof(TabMenuHeaderViewModel)}.{nameof(this.ImageUri)}");
            }
        }

        /// <summary>
        /// The unicode text for the image value as defined in the shared image codepoints constants.
        /// </summary>
        public string ImageUnicode
        {
            get
            {
                return this.imageUnicode;
            }

            set
            {
                this.SetPropertyValue(ref this.imageUnicode, value, true, $"{nameof(TabMenuHeaderViewModel)}.{nameof(this.ImageUnicode)}");
            }
        }

        /// <summary>
        /// Gets or sets the interaction index.
        /// </summary>
        public int InteractionIndex
        {
            get
            {
                return this.interactionIndex;
            }

            set
            {
                this.SetPropertyValue(ref this.interactionIndex, value, true, $"{nameof(TabMenuHeaderViewModel)}.{nameof(this.InteractionIndex)}");
            }
        }

        /// <summary>
        /// Gets the user interaction count.
        /// </summary>
        /// <value>
        /// The user interaction count.
        /// </value>
        public long UserInteractionCount
        {
            get
            {
                return this.userInteractionCount;
            }
            private set
            {
                // The third argument is false here, unlike the public properties, so this value is
                // set with a different notification mode than the others.
                this.SetPropertyValue(ref this.userInteractionCount, value, false, $"{nameof(TabMenuHeaderViewModel)}.{nameof(this.UserInteractionCount)}");
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Handles the changing of a value of a IsSelected property on a UI form.
        /// </summary>
        /// <param name="currentIsSelectedValue">The current IsSelected property value.</param>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            // Failures in the base handler or in the count update are logged and swallowed, so a
            // selection change never throws back into the caller.
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                if (currentIsSelectedValue)
                {
                    // The count only rises when the item becomes selected, so deselecting never
                    // lowers it and reselecting the same tab counts again. It is a long, so it
                    // will not realistically overflow.
                    ++this.UserInteractionCount;
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.Log(exception, LogLevel.Normal);
            }
        }

        /// <summary>
        /// String fields start as empty rather than null, so bindings see an empty caption or icon
        /// until a value is set.
        /// </summary>
        string text = string.Empty;
        string iconText = string.Empty;
        /// <summary>
        /// ImageUri is the only reference field left null by default, so consumers must handle a
        /// missing image.
        /// </summary>
        Uri imageUri;
        string imageUnicode = string.Empty;
        int interactionIndex;
        long userInteractionCount;
    }
}
