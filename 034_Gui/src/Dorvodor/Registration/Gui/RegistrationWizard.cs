/*
 * Declares the exceptions raised for rejected registrations and dialog results, a static wizard
 * class that holds shared registration state and a deactivation call, an update notice dialog with
 * an event-to-code lookup, and the registration form's control setup. Deactivate asks the
 * licensing API to release the licence and turns a failed result into an
 * InvalidRegistrationException carrying the API's message. The form's InitializeComponent builds
 * every control first and only then configures and wires them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Dorvodor.Registration.Api;

namespace Dorvodor.Registration.Gui
{
    [Serializable]
    public class InvalidDialogResultException : Exception
    {
        public override string Message { get; }
    }

    public static class RegistrationWizard
    {
        /// <summary>
        /// The class is static, so these fields are one shared copy for the whole process rather
        /// than per caller.
        /// </summary>
        private static EventHandler registrationCompletedHandler;
        /// <summary>
        /// Being volatile, a write to this flag on one thread is seen by reads on other threads
        /// without extra locking.
        /// </summary>
        private static volatile bool isInitialized;
        private static Icon appIcon;
        private static Image primaryImage;
        private static Image secondaryImage;
        private static Control ownerControl;
        private static string appName;

        /// <summary>
        /// A static event keeps its subscribers reachable until they unsubscribe.
        /// </summary>
        public static event EventHandler RegistrationCompleted;

        /// <summary>
        /// Releases this tool's licence; a refusal from the licensing API is thrown with its message.
        /// </summary>
        public static void Deactivate()
        {
            RegistrationAccess.RegistrationResult result = RegistrationAccess.Deactivate();
            // Only a failed result throws; on success Message is never read.
            if (!result.Success)
                throw new InvalidRegistrationException(result.Message);
        }
        /// <summary>
        /// Nested and internal, so code outside this assembly cannot construct it.
        /// </summary>
        internal class RegistrationEventArgs : EventArgs
        {
            private readonly bool wasUpdated;
            private readonly string updatedVersion;
        }
    }

    [Serializable]
    public class InvalidRegistrationException : Exception
    {
        /// <summary>
        /// Storing the text in the get-only override makes Message return the API's wording instead
        /// of the base exception's default.
        /// </summary>
        public InvalidRegistrationException(string message) { Message = message; }
        public override string Message { get; }
    }
}

internal sealed class UpdateNotice : DialogBase
{
    private Dorvodor.Registration.Api.UpdateResults _updateResults;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// A pure lookup: 28 gives -60, 26 gives -7, 34 gives -6 and 32 gives -62, while 31 and any
    /// unlisted input both give -1, so a caller cannot tell those two apart from the result.
    /// </summary>
    internal static int ComputeOpcode(int _event)
    {
        switch (_event)
        {
            case 28:
                {
                    return -60;
                }

            case 31:
                {
                    return -1;
                }

            case 26:
                {
                    return -7;
                }

            case 34:
                {
                    return -6;
                }

            case 32:
                {
                    return -62;
                }

            default:
                {
                    return -1;
                }
        }
    }
}

internal sealed partial class RegistrationForm : BaseForm
{
    private char validKey;
    private bool abort;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox cdKey1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox cdKey2;
    private System.Windows.Forms.Label instLbl;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Button registerBtn;
    private System.Windows.Forms.LinkLabel nextLink;
    private LogoPictureBox logoBox;
    private System.Windows.Forms.Label LogoLabel;
    private System.Windows.Forms.LinkLabel deactLink;
    private System.Windows.Forms.LinkLabel prevVersLink;
    private System.Windows.Forms.ToolTip prevVersLinkToolTip;
    private System.Windows.Forms.Button copyBtn;
    private System.Windows.Forms.TextBox cdKey3;

    /// <summary>
    /// Sixteen fields are created before any property is set, and the tooltip is the only one built
    /// with components passed in. Several handlers serve more than one sender: CdKey_Changed takes
    /// both key boxes and nextLink, Register_Click takes registerBtn and deactLink, and
    /// PrevVersion_Click takes headerControl and prevVersLink.
    /// </summary>
    private void InitializeComponent()
    {
        components = Holder312.Invoke();
        label1 = Holder154.Invoke();
        cdKey1 = Holder313.Invoke();
        label2 = Holder154.Invoke();
        cdKey2 = Holder313.Invoke();
        instLbl = Holder154.Invoke();
        label4 = Holder154.Invoke();
        registerBtn = Holder245.Invoke();
        nextLink = Holder314.Invoke();
        logoBox = Holder246.Invoke();
        LogoLabel = Holder154.Invoke();
        deactLink = Holder314.Invoke();
        prevVersLink = Holder314.Invoke();
        prevVersLinkToolTip = Holder315.Invoke(components);
        copyBtn = Holder245.Invoke();
        cdKey3 = Holder313.Invoke();
        Holder129.Invoke(this);
        Holder162.Invoke(headerControl, NumberTable.GetInt32(13));
        Holder149.Invoke(headerControl, StringTable.GetString(29690));
        Holder157.Invoke(headerControl, new System.EventHandler(PrevVersion_Click));
        // label1
        Holder250.Invoke(label1, NumberTable.GetInt32(2) != 0);
        Holder158.Invoke(label1, new System.Drawing.Point(NumberTable.GetInt32(54), NumberTable.GetInt32(55)));
        Holder160.Invoke(label1, StringTable.GetString(29599));
        Holder161.Invoke(label1, new System.Drawing.Size(NumberTable.GetInt32(56), NumberTable.GetInt32(44)));
        Holder162.Invoke(label1, NumberTable.GetInt32(57));
        Holder149.Invoke(label1, StringTable.GetString(29615));
        // cdKey1
        Holder158.Invoke(cdKey1, new System.Drawing.Point(NumberTable.GetInt32(58), NumberTable.GetInt32(59)));
        Holder160.Invoke(cdKey1, StringTable.GetString(29620));
        Holder161.Invoke(cdKey1, new System.Drawing.Size(NumberTable.GetInt32(60), NumberTable.GetInt32(32)));
        Holder162.Invoke(cdKey1, NumberTable.GetInt32(2));
        Holder316.Invoke(cdKey1, new System.EventHandler(CdKey_Changed));
        // label2
        Holder250.Invoke(label2, NumberTable.GetInt32(2) != 0);
        Holder158.Invoke(label2, new System.Drawing.Point(NumberTable.GetInt32(54), NumberTable.GetInt32(61)));
        Holder160.Invoke(label2, StringTable.GetString(29508));
        Holder161.Invoke(label2, new System.Drawing.Size(NumberTable.GetInt32(62), NumberTable.GetInt32(44)));
        Holder162.Invoke(label2, NumberTable.GetInt32(36));
        Holder149.Invoke(label2, StringTable.GetString(29519));
        // cdKey2
        Holder158.Invoke(cdKey2, new System.Drawing.Point(NumberTable.GetInt32(58), NumberTable.GetInt32(63)));
        Holder160.Invoke(cdKey2, StringTable.GetString(29524));
        Holder308.Invoke(cdKey2, (char)NumberTable.GetInt32(52));
        Holder161.Invoke(cdKey2, new System.Drawing.Size(NumberTable.GetInt32(64), NumberTable.GetInt32(32)));
        Holder162.Invoke(cdKey2, NumberTable.GetInt32(3));
        Holder316.Invoke(cdKey2, new System.EventHandler(CdKey_Changed));
        // instLbl
        Holder250.Invoke(instLbl, NumberTable.GetInt32(2) != 0);
        Holder215.Invoke(instLbl, Holder248.Invoke(StringTable.GetString(29540), NumberTable.GetSingle(3), (System.Drawing.FontStyle)NumberTable.GetInt32(1), (System.Drawing.GraphicsUnit)NumberTable.GetInt32(11), (byte)NumberTable.GetInt32(1)));
        Holder158.Invoke(instLbl, new System.Drawing.Point(NumberTable.GetInt32(49), NumberTable.GetInt32(7)));
        Holder160.Invoke(instLbl, StringTable.GetString(29553));
        Holder161.Invoke(instLbl, new System.Drawing.Size(NumberTable.GetInt32(65), NumberTable.GetInt32(44)));
        Holder162.Invoke(instLbl, NumberTable.GetInt32(66));
        Holder149.Invoke(instLbl, StringTable.GetString(29453));
        // label4
        Holder186.Invoke(label4, Holder317.Invoke());
        Holder318.Invoke(label4, NumberTable.GetInt32(1) != 0);
        Holder320.Invoke(label4, Holder319.Invoke());
        Holder158.Invoke(label4, new System.Drawing.Point(NumberTable.GetInt32(58), NumberTable.GetInt32(67)));
        Holder160.Invoke(label4, StringTable.GetString(29499));
        Holder161.Invoke(label4, new System.Drawing.Size(NumberTable.GetInt32(60), NumberTable.GetInt32(68)));
        Holder162.Invoke(label4, NumberTable.GetInt32(69));
        Holder216.Invoke(label4, (System.Drawing.ContentAlignment)NumberTable.GetInt32(4));
        // registerBtn
        Holder247.Invoke(registerBtn, (System.Windows.Forms.AnchorStyles)NumberTable.GetInt32(23));
        Holder158.Invoke(registerBtn, new System.Drawing.Point(NumberTable.GetInt32(40), NumberTable.GetInt32(41)));
        Holder160.Invoke(registerBtn, StringTable.GetString(29398));
        Holder161.Invoke(registerBtn, new System.Drawing.Size(NumberTable.GetInt32(42), NumberTable.GetInt32(29)));
        Holder162.Invoke(registerBtn, NumberTable.GetInt32(70));
        Holder149.Invoke(registerBtn, StringTable.GetString(29419));
        Holder249.Invoke(registerBtn, NumberTable.GetInt32(2) != 0);
        Holder157.Invoke(registerBtn, new System.EventHandler(Register_Click));
        // nextLink
        Holder250.Invoke(nextLink, NumberTable.GetInt32(2) != 0);
        Holder158.Invoke(nextLink, new System.Drawing.Point(NumberTable.GetInt32(54), NumberTable.GetInt32(71)));
        Holder160.Invoke(nextLink, StringTable.GetString(29433));
        Holder161.Invoke(nextLink, new System.Drawing.Size(NumberTable.GetInt32(72), NumberTable.GetInt32(44)));
        Holder162.Invoke(nextLink, NumberTable.GetInt32(73));
        Holder321.Invoke(nextLink, NumberTable.GetInt32(2) != 0);
        Holder149.Invoke(nextLink, StringTable.GetString(29337));
        Holder322.Invoke(nextLink, new System.Windows.Forms.LinkLabelLinkClickedEventHandler(CdKey_Changed));
        // logoBox
        Holder158.Invoke(logoBox, new System.Drawing.Point(NumberTable.GetInt32(58), NumberTable.GetInt32(74)));
        Holder160.Invoke(logoBox, StringTable.GetString(29361));
        Holder161.Invoke(logoBox, new System.Drawing.Size(NumberTable.GetInt32(75), NumberTable.GetInt32(75)));
        Holder162.Invoke(logoBox, NumberTable.GetInt32(5));
        Holder251.Invoke(logoBox, NumberTable.GetInt32(1) != 0);
        Holder149.Invoke(logoBox, StringTable.GetString(29361));
        // LogoLabel
        Holder158.Invoke(LogoLabel, new System.Drawing.Point(NumberTable.GetInt32(76), NumberTable.GetInt32(74)));
        Holder160.Invoke(LogoLabel, StringTable.GetString(29279));
        Holder161.Invoke(LogoLabel, new System.Drawing.Size(NumberTable.GetInt32(77), NumberTable.GetInt32(75)));
        Holder162.Invoke(LogoLabel, NumberTable.GetInt32(14));
        Holder149.Invoke(LogoLabel, StringTable.GetString(29291));
        Holder216.Invoke(LogoLabel, (System.Drawing.ContentAlignment)NumberTable.GetInt32(4));
        // deactLink
        Holder158.Invoke(deactLink, new System.Drawing.Point(NumberTable.GetInt32(78), NumberTable.GetInt32(55)));
        Holder160.Invoke(deactLink, StringTable.GetString(29304));
        Holder161.Invoke(deactLink, new System.Drawing.Size(NumberTable.GetInt32(79), NumberTable.GetInt32(44)));
        Holder162.Invoke(deactLink, NumberTable.GetInt32(5));
        Holder321.Invoke(deactLink, NumberTable.GetInt32(2) != 0);
        Holder149.Invoke(deactLink, StringTable.GetString(29200));
        Holder216.Invoke(deactLink, (System.Drawing.ContentAlignment)NumberTable.GetInt32(13));
        Holder322.Invoke(deactLink, new System.Windows.Forms.LinkLabelLinkClickedEventHandler(Register_Click));
        // prevVersLink
        Holder158.Invoke(prevVersLink, new System.Drawing.Point(NumberTable.GetInt32(80), NumberTable.GetInt32(61)));
        Holder160.Invoke(prevVersLink, StringTable.GetString(29208));
        Holder161.Invoke(prevVersLink, new System.Drawing.Size(NumberTable.GetInt32(81), NumberTable.GetInt32(44)));
        Holder162.Invoke(prevVersLink, NumberTable.GetInt32(14));
        Holder321.Invoke(prevVersLink, NumberTable.GetInt32(2) != 0);
        Holder149.Invoke(prevVersLink, StringTable.GetString(29200));
        Holder216.Invoke(prevVersLink, (System.Drawing.ContentAlignment)NumberTable.GetInt32(13));
        Holder322.Invoke(prevVersLink, new System.Windows.Forms.LinkLabelLinkClickedEventHandler(PrevVersion_Click));
        // copyBtn
        Holder310.Invoke(copyBtn, Holder311.Invoke());
        Holder323.Invoke(copyBtn, (System.Windows.Forms.ImageLayout)NumberTable.GetInt32(11));
        Holder325.Invoke(Holder324.Invoke(copyBtn), NumberTable.GetInt32(1));
        Holder326.Invoke(copyBtn, (System.Windows.Forms.FlatStyle)NumberTable.GetInt32(1));
        Holder158.Invoke(copyBtn, new System.Drawing.Point(NumberTable.GetInt32(82), NumberTable.GetInt32(63)));
        Holder160.Invoke(copyBtn, StringTable.GetString(29232));
        Holder161.Invoke(copyBtn, new System.Drawing.Size(NumberTable.GetInt32(32), NumberTable.GetInt32(32)));
        Holder162.Invoke(copyBtn, NumberTable.GetInt32(11));
        Holder249.Invoke(copyBtn, NumberTable.GetInt32(2) != 0);
        Holder157.Invoke(copyBtn, new System.EventHandler(CopyBtn_Click));
        Holder327.Invoke(copyBtn, new System.EventHandler(CopyBtn_MouseEnter));
        Holder328.Invoke(copyBtn, new System.EventHandler(CopyBtn_MouseLeave));
        // cdKey3
        Holder247.Invoke(cdKey3, (System.Windows.Forms.AnchorStyles)NumberTable.GetInt32(26));
        Holder329.Invoke(cdKey3, (System.Windows.Forms.BorderStyle)NumberTable.GetInt32(1));
        Holder320.Invoke(cdKey3, Holder330.Invoke());
        Holder158.Invoke(cdKey3, new System.Drawing.Point(NumberTable.GetInt32(40), NumberTable.GetInt32(83)));
        Holder160.Invoke(cdKey3, StringTable.GetString(30147));
        Holder331.Invoke(cdKey3, NumberTable.GetInt32(2) != 0);
        Holder161.Invoke(cdKey3, new System.Drawing.Size(NumberTable.GetInt32(84), NumberTable.GetInt32(44)));
        Holder162.Invoke(cdKey3, NumberTable.GetInt32(18));
        Holder251.Invoke(cdKey3, NumberTable.GetInt32(1) != 0);
        Holder149.Invoke(cdKey3, StringTable.GetString(30175));
        Holder332.Invoke(cdKey3, (System.Windows.Forms.HorizontalAlignment)NumberTable.GetInt32(2));
        // form
        Holder131.Invoke(this, new System.Drawing.SizeF(NumberTable.GetSingle(0), NumberTable.GetSingle(0)));
        Holder132.Invoke(this, new System.Drawing.Size(NumberTable.GetInt32(15), NumberTable.GetInt32(16)));
        Holder164.Invoke(Holder163.Invoke(this), cdKey3);
        Holder164.Invoke(Holder163.Invoke(this), copyBtn);
        Holder164.Invoke(Holder163.Invoke(this), prevVersLink);
        Holder164.Invoke(Holder163.Invoke(this), deactLink);
        Holder164.Invoke(Holder163.Invoke(this), LogoLabel);
        Holder164.Invoke(Holder163.Invoke(this), logoBox);
        Holder164.Invoke(Holder163.Invoke(this), nextLink);
        Holder164.Invoke(Holder163.Invoke(this), instLbl);
        Holder164.Invoke(Holder163.Invoke(this), label1);
        Holder164.Invoke(Holder163.Invoke(this), registerBtn);
        Holder164.Invoke(Holder163.Invoke(this), label4);
        Holder164.Invoke(Holder163.Invoke(this), cdKey2);
        Holder164.Invoke(Holder163.Invoke(this), cdKey1);
        Holder164.Invoke(Holder163.Invoke(this), label2);
        Holder134.Invoke(this, StringTable.GetString(30173));
        Holder165.Invoke(Holder163.Invoke(this), headerControl, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), label2, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), cdKey1, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), cdKey2, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), label4, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), registerBtn, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), label1, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), instLbl, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), nextLink, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), logoBox, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), LogoLabel, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), deactLink, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), prevVersLink, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), copyBtn, NumberTable.GetInt32(1));
        Holder165.Invoke(Holder163.Invoke(this), cdKey3, NumberTable.GetInt32(1));
        Holder135.Invoke(this, NumberTable.GetInt32(1) != 0);
        Holder252.Invoke(this);
    }
}
