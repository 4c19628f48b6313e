/*
 * Marks a bound TextBox invalid when a required value is missing or, for file-name fields, when it
 * contains characters not allowed in a file name. Validation runs on every text change and on
 * focus loss, but only while IsRequired is true and the Text property has a binding. The error is
 * raised by hand through Validation.MarkInvalid, using a RequiredFieldValidationRule only as the
 * error's rule object, and the message is also set as the box's tooltip. A later pass with no
 * error clears both.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace EvsaNia.Behaviors
{
    public class RequiredFieldValidationBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Defaults to false, which turns off all checking, including the file-name check.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(nameof(IsRequired), typeof(bool), typeof(RequiredFieldValidationBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(RequiredFieldValidationBehavior), new PropertyMetadata("This field is required."));

        /// <summary>
        /// Only the value "filename", in any letter case, adds the file-name check; any other value
        /// adds nothing.
        /// </summary>
        public static readonly DependencyProperty ContentTypeProperty =
            DependencyProperty.Register(nameof(ContentType), typeof(string), typeof(RequiredFieldValidationBehavior));

        public static readonly DependencyProperty InvalidFileNameErrorMessageProperty =
            DependencyProperty.Register(nameof(InvalidFileNameErrorMessage), typeof(string), typeof(RequiredFieldValidationBehavior), new PropertyMetadata("Filename contains invalid characters."));

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        public string ContentType
        {
            get => (string)GetValue(ContentTypeProperty);
            set => SetValue(ContentTypeProperty, value);
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public string InvalidFileNameErrorMessage
        {
            get => (string)GetValue(InvalidFileNameErrorMessageProperty);
            set => SetValue(InvalidFileNameErrorMessageProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.LostFocus += OnLostFocus;
            AssociatedObject.TextChanged += OnTextChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.LostFocus -= OnLostFocus;
            AssociatedObject.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            Validate();
        }

        private void Validate()
        {
            if (!IsRequired) return;

            var bindingExpression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
            // MarkInvalid needs a binding expression, so an unbound TextBox is never marked.
            if (bindingExpression == null) return;

            // The text is trimmed first, so text of only spaces counts as empty and gets
            // ErrorMessage. The file-name check also sees the trimmed text, so leading or trailing
            // spaces are never reported.
            var text = AssociatedObject.Text?.Trim();
            string errorContent = null;
            if (string.IsNullOrEmpty(text))
            {
                errorContent = ErrorMessage;
            }
            else if (ContentType != null && ContentType.ToLower() == "filename")
            {
                // Path.GetInvalidFileNameChars includes characters such as a slash, colon or
                // question mark, so "a:b" gets InvalidFileNameErrorMessage.
                if (text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    errorContent = InvalidFileNameErrorMessage;
                }
            }

            if (errorContent != null)
            {
                ToolTipService.SetToolTip(AssociatedObject, errorContent);
                // The error is attached directly to the binding expression and stays until this
                // method clears it.
                Validation.MarkInvalid(bindingExpression,
                    new ValidationError(new RequiredFieldValidationRule(), bindingExpression)
                    {
                        ErrorContent = errorContent
                    });
            }
            else
            {
                // With no error found, both the validation error and the tooltip are removed.
                Validation.ClearInvalid(bindingExpression);
                ToolTipService.SetToolTip(AssociatedObject, null);
            }
        }
    }
}
