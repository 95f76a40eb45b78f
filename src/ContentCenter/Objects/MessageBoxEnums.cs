/*
 * Defines enumerations for message box icons, button sets and the choice of default button; they
 * hold no logic of their own. MessageButtons uses 0 to 5 in the same order as
 * System.Windows.Forms.MessageBoxButtons, so a value such as YesNo = 4 converts to that type by a
 * plain cast. MessageDefaultButton uses 0x0, 0x100 and 0x200, which are the values of
 * MessageBoxDefaultButton, so Button2 = 0x100 = 256 also converts by cast. Renumbering either enum
 * would make a direct cast pick the wrong member.
 */
using Inventor;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using System.Xml.Serialization;


namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// These values run from 0 to 8 and do not follow MessageBoxIcon, where Hand, Stop and Error
    /// all equal 16. Here every member is distinct, so Error (1) and Stop (3) compare unequal even
    /// though they describe the same symbol. Turning one into a MessageBoxIcon therefore needs an
    /// explicit mapping, not a cast.
    /// </summary>
    public enum MessageIcon
    {
        //
        // Summary:
        //     The message box contains no symbols.
        None = 0,
        //
        // Summary:
        //     The message box contains a symbol consisting of white X in a circle with a
        //     red background.
        Error = 1,
        //
        // Summary:
        //     The message box contains a symbol consisting of a white X in a circle with
        //     a red background.
        Hand = 2,
        //
        // Summary:
        //     The message box contains a symbol consisting of white X in a circle with a
        //     red background.
        Stop = 3,
        //
        // Summary:
        //     The message box contains a symbol consisting of a question mark in a circle.
        Question = 4,
        //
        // Summary:
        //     The message box contains a symbol consisting of an exclamation point in a
        //     triangle with a yellow background.
        Exclamation = 5,
        //
        // Summary:
        //     The message box contains a symbol consisting of an exclamation point in a
        //     triangle with a yellow background.
        Warning = 6,
        //
        // Summary:
        //     The message box contains a symbol consisting of a lowercase letter i in a
        //     circle.
        Information = 7,
        //
        // Summary:
        //     The message box contains a symbol consisting of a lowercase letter i in a
        //     circle.
        Asterisk = 8
    }

    /// <summary>
    /// Specifies the buttons that are displayed on a message box.
    /// </summary>
    public enum MessageButtons
    {
        //
        // Summary:
        //     The message box displays an OK button.
        OK = 0,
        //
        // Summary:
        //     Specifies that the message box displays OK and Cancel buttons.
        OKCancel = 1,
        //
        // Summary:
        //     The message box displays Abort, Retry, and Ignore buttons.
        AbortRetryIgnore = 2,
        //
        // Summary:
        //     The message box displays Yes, No, and Cancel buttons.
        YesNoCancel = 3,
        //
        // Summary:
        //     The message box displays Yes and No buttons.
        YesNo = 4,
        //
        // Summary:
        //     The message box displays Retry and Cancel buttons.
        RetryCancel = 5
    }

    /// <summary>
    /// Specifies the default button on the message box.
    /// </summary>
    public enum MessageDefaultButton
    {
        //
        // Summary:
        //     The first button on the message box is the default button.
        Button1 = 0x0,
        //
        // Summary:
        //     The second button on the message box is the default button.
        Button2 = 0x100,
        //
        // Summary:
        //     The third button on the message box is the default button.
        Button3 = 0x200,
    }
}
