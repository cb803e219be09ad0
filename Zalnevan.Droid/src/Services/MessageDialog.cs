/*
 * Builds Android alert dialogs for the shared code on the current activity. Each public method
 * picks a dialog type, and the confirm methods first store their button labels in instance fields;
 * all of them then call the private builder. The builder chooses the theme, sets either message
 * text or a custom view, adds the buttons for that type and attaches a listener that colours those
 * buttons once the dialog is shown. Because the labels live in shared fields, each confirm call
 * must write them before building.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Zalnevan.Core.Interfaces;
using Zalnevan.Droid.Helpers;

namespace Zalnevan.Droid.Services
{
    /// <summary>
    /// Shows alert and confirmation dialogs on the current activity and tints their buttons once
    /// shown.
    /// </summary>
    public class MessageDialog : IMessageDialog
    {
        #region Private methods
        /// <summary>
        /// Written by the confirm methods and read only while a dialog is built, because ToUpper
        /// copies the text into the button then. They keep their values afterwards, so a later
        /// two-button call leaves the previous neutral label stored but unused.
        /// </summary>
        string textConfirmYes;
        string textConfirmNo;
        string textConfirmNeutral;
        /// <summary>
        /// Central builder; does nothing when no activity is alive to host the dialog.
        /// </summary>
        void SendMessage(DialogTypeValues dialogTypeValue, string message, string title, bool cancelable = false, Action acceptAction = null, Action rejectAction = null, Action neutralAction = null, View contentView = null)
        {
            if (!AppInstance.ActivityIsAlive()) return;

            // Create() is called at once, so every setter below acts on the dialog itself rather
            // than on the builder.
            AlertDialog d;
            // Only the three-button dialog uses the custom alert theme.
            if (dialogTypeValue == DialogTypeValues.ConfirmYesNoNeutral)
            {
                d = new AlertDialog.Builder(AppInstance.CurrentActivity, Resource.Style.MyThemeForAlertDialog).Create();
            }
            else
            {
                d = new AlertDialog.Builder(AppInstance.CurrentActivity).Create();
            }
            // A null title is turned into empty text before it is passed on.
            d.SetTitle(title ?? string.Empty);
            // Every public method passes false, so back presses and taps outside do not close the
            // dialog. Only one of its buttons closes it.
            d.SetCancelable(cancelable);
            // A custom view replaces the message text; both are never shown together.
            if (contentView != null)
            {
                d.SetView(contentView);
            }
            else
            {
                d.SetMessage(message);
            }

            switch (dialogTypeValue)
            {
                // The single OK button uses the neutral slot, which the show listener colours for
                // this type. With a null acceptAction, a tap only closes the dialog.
                case DialogTypeValues.AlertOk:
                    d.SetButton((int)DialogButtonType.Neutral,
                                Core.TranslationManager.Translate("dialog.action.ok").ToUpper(), (sender, args) => acceptAction?.Invoke());
                    break;
                case DialogTypeValues.ConfirmYesNo:
                    // The confirm texts must be set before this call, because ToUpper on a null
                    // label throws.
                    d.SetButton((int)DialogButtonType.Positive,
                                textConfirmYes.ToUpper(), (sender, args) => acceptAction?.Invoke());
                    d.SetButton((int)DialogButtonType.Negative,
                                textConfirmNo.ToUpper(), (sender, args) => rejectAction?.Invoke());
                    break;
                // Only AskMultipleQuestion requests this type, and it sets all three labels first.
                case DialogTypeValues.ConfirmYesNoNeutral:
                    d.SetButton((int)DialogButtonType.Positive,
                                textConfirmYes.ToUpper(), (sender, args) => acceptAction?.Invoke());
                    d.SetButton((int)DialogButtonType.Negative,
                                textConfirmNo.ToUpper(), (sender, args) => rejectAction?.Invoke());
                    d.SetButton((int)DialogButtonType.Neutral,
                                textConfirmNeutral.ToUpper(), (sender, args) => neutralAction?.Invoke());
                    break;
            }

            // Button colours can only be set after showing, since buttons do not exist until then.
            d.SetOnShowListener(new DialogInterfaceOnShowListener(dialogTypeValue));

            // Show comes after the listener is attached, so OnShow runs for this first display.
            d.Show();
        }
        /// <summary>
        /// Colours the buttons present for the type of its own dialog, since another dialog may be
        /// requested before this one's show callback runs.
        /// </summary>
        private class DialogInterfaceOnShowListener : Java.Lang.Object, IDialogInterfaceOnShowListener
        {
            /// <summary>
            /// Captured per dialog, so the buttons coloured always match the type this dialog was
            /// built with.
            /// </summary>
            readonly DialogTypeValues _dialogTypeValue;

            public DialogInterfaceOnShowListener(DialogTypeValues dialogTypeValue)
            {
                _dialogTypeValue = dialogTypeValue;
            }

            /// <summary>
            /// The button slots looked up here must match the ones the builder filled for the same
            /// type. For example, ConfirmYesNo colours Positive and Negative but not Neutral.
            /// </summary>
            public void OnShow(IDialogInterface dialog)
            {
                var color = CustomColors.BlueBlackColor;
                switch (_dialogTypeValue)
                {
                    case DialogTypeValues.AlertOk:
                        ((AlertDialog)dialog).GetButton((int)DialogButtonType.Neutral).SetTextColor(color);
                        break;
                    case DialogTypeValues.ConfirmYesNo:
                        ((AlertDialog)dialog).GetButton((int)DialogButtonType.Positive).SetTextColor(color);
                        ((AlertDialog)dialog).GetButton((int)DialogButtonType.Negative).SetTextColor(color);
                        break;
                    case DialogTypeValues.ConfirmYesNoNeutral:
                        ((AlertDialog)dialog).GetButton((int)DialogButtonType.Positive).SetTextColor(color);
                        ((AlertDialog)dialog).GetButton((int)DialogButtonType.Negative).SetTextColor(color);
                        ((AlertDialog)dialog).GetButton((int)DialogButtonType.Neutral).SetTextColor(color);
                        break;
                }
            }
        }
        #endregion

        #region Interface Methods

        /// <summary>
        /// Same as the one-argument SendMessage, but with the translated "alert" text as title.
        /// </summary>
        public void SendAlert(string message)
        {
            SendMessage(DialogTypeValues.AlertOk, message, Core.TranslationManager.Translate("alert"));
        }
        /// <summary>
        /// Takes the message first, while the overloads below take the title first, so arguments
        /// are easy to swap by mistake.
        /// </summary>
        public void SendMessage(string message, string title = null)
        {
            SendMessage(DialogTypeValues.AlertOk, message, title);
        }
        /// <summary>
        /// okAction runs when the OK button is tapped.
        /// </summary>
        public void SendMessage(string title, string message, Action okAction)
        {
            SendMessage(DialogTypeValues.AlertOk, message, title, false, okAction);
        }
        /// <summary>
        /// customView is shown instead of the message, so the message is not displayed when a view
        /// is given.
        /// </summary>
        public void SendMessage(string title, string message, Action okAction, View customView)
        {
            SendMessage(DialogTypeValues.AlertOk, message, title, false, okAction, null, null, customView);
        }
        /// <summary>
        /// Uses the translated yes and no labels before showing a two-button dialog.
        /// </summary>
        public void SendMessage(string title, string message, Action yesAction, Action noAction)
        {
            // Replaces any labels left by an earlier AskQuestion call, so a yes/no dialog always
            // shows the translated texts.
            textConfirmYes = Core.TranslationManager.Translate("dialog.action.yes");
            textConfirmNo = Core.TranslationManager.Translate("dialog.action.no");
            SendMessage(DialogTypeValues.ConfirmYesNo, message, title, false, yesAction, noAction);
        }

        /// <summary>
        /// The caller's labels are used as given and upper-cased when the dialog is built. Null
        /// labels make that step throw.
        /// </summary>
        public void AskQuestion(string question, string buttonAfirmative, string buttonNegative, Action positiveAction, Action negativeAction, string title = null)
        {
            textConfirmYes = buttonAfirmative;
            textConfirmNo = buttonNegative;
            SendMessage(DialogTypeValues.ConfirmYesNo, question, title, false, positiveAction, negativeAction);
        }

        public void AskMultipleQuestion(string question, string buttonAfirmative, string buttonNegative, string buttonNeutral, Action positiveAction, Action negativeAction, Action neutralAction, string title = null)
        {
            textConfirmYes = buttonAfirmative;
            textConfirmNo = buttonNegative;
            textConfirmNeutral = buttonNeutral;
            SendMessage(DialogTypeValues.ConfirmYesNoNeutral, question, title, false, positiveAction, negativeAction, neutralAction);
        }

        /// <summary>
        /// Behaves exactly like AskQuestion; the buttons keep their order.
        /// </summary>
        public void AskQuestionReverse(string question, string buttonAfirmative, string buttonNegative, Action positiveAction, Action negativeAction, string title = null)
        {
            AskQuestion(question, buttonAfirmative, buttonNegative, positiveAction, negativeAction, title);
        }

        /// <summary>
        /// Unlike the dialogs, it does not check ActivityIsAlive. It uses the current activity as
        /// context with the short duration.
        /// </summary>
        public void MakeToast(string text)
        {
            Toast.MakeText(AppInstance.CurrentActivity, text, ToastLength.Short).Show();
        }

        #endregion

        /// <summary>
        /// Both the builder and the show listener switch on these values. A new type needs a case
        /// in each switch, or its dialog gets no buttons and no colouring.
        /// </summary>
        private enum DialogTypeValues
        {
            AlertOk = 0,
            ConfirmYesNo = 1,
            ConfirmYesNoNeutral = 2
        }
    }
}
