/*
 * Platform dialogs for toasts, alerts, messages and two- or three-button questions, each running
 * the callback of the button chosen.
 */
using System;

namespace Zalnevan.Core.Interfaces
{
    public interface IMessageDialog
    {
        void MakeToast(string text);

        void SendAlert(string message);

        void SendMessage(string message, string title = null);

        /// <summary>
        /// Title comes first in this overload, while the other SendMessage takes the message first.
        /// </summary>
        void SendMessage(string title, string message, Action okAction);

        /// <summary>
        /// negativeAction and title are optional here.
        /// </summary>
        void AskQuestion(string question, string buttonAfirmative, string buttonNegative, Action positiveAction, Action negativeAction = null, string title = null);

        /// <summary>
        /// Same arguments as AskQuestion, except that negativeAction must be given.
        /// </summary>
        void AskQuestionReverse(string question, string buttonAfirmative, string buttonNegative, Action positiveAction, Action negativeAction, string title = null);

        void AskMultipleQuestion(string question, string buttonAfirmative, string buttonNegative, string buttonNeutral, Action positiveAction, Action negativeAction, Action neutralAction, string title = null);
    }
}
