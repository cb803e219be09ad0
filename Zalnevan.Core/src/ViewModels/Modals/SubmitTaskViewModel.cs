/*
 * Manages a modal where the user attaches documents and submits them for a task message in a chat
 * channel. Prepare places a DocumentWildcard placeholder in Documents, and AddDocument inserts
 * each real document before it, so a count above one means something is attached. Submitting asks
 * first, then sends each unsent document in order through WSConnector with a counter that carries
 * over between attempts. Closing with documents attached asks for confirmation, while
 * ForceCloseViewModel skips that prompt after a successful submit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.Models.NonFirebaseModels;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels.Modals
{
	public class SubmitTaskViewModel : BaseViewModel
	{
		public ObservableCollection<Document> Documents { get; private set; }

		public SubmitTaskViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
		{
			Documents = new ObservableCollection<Document>();
			SubmitDocumentsCommand = new MvxCommand(SubmitDocumentsQuestion);
		}

		public IMvxCommand SubmitDocumentsCommand { get; private set; }

		ChatMessage ChatMessage;
		OpenChannelManager ChannelManager;

		public override void Prepare(EmptyParameters par)
		{
			var pars = (StringParameters)par;
			// firstString is the channel Guid and secondString the message Guid. If either is
			// missing, ChannelManager and ChatMessage stay unset.
			if (!String.IsNullOrEmpty(pars.firstString) && !String.IsNullOrEmpty(pars.secondString))
			{
				ChannelManager = OpenChannelsCaches.GetOpenChannelManager(pars.firstString);
				ChatMessage = ChannelManager.GetChatMessage(pars.secondString);
			}

			// The placeholder is added even without a message, which is why document counts start
			// at 1.
			Documents.Add(new DocumentWildcard());
		}

		public string ViewTitle()
		{
			// Uses the submission column title when one is set, otherwise the message title.
			return ChatMessage.SubmissionColumnConfigTitle ?? ChatMessage.Title;
		}
		public bool ShowDueDateString()
		{
			// A stored date in year 1, the default DateTime value, is treated as no due date.
			if (ChatMessage.SubmissionDueDate.HasValue)
				return ChatMessage.SubmissionDueDate.Value.Year != 1;
			else
				return false;
		}

		public string DueDateString()
		{
            return TranslationManager.Translate("message.submission.due_date") + " " + DateTimeExtension.ToLongTimeLocalString(ChatMessage.SubmissionDueDate);
		}

		public string GetMessageString()
		{
			return ChatMessage.GetText();
		}

		public bool HasDocuments()
		{
			// The count includes the placeholder, so a count of 1 means nothing is attached.
			return DocumentCount() > 1;
		}

		public int DocumentCount()
		{
			if (Documents != null)
				return Documents.Count();
			else
				return 0;
		}

		public override Task<bool> CloseViewModel()
		{
			// With documents attached, the prompt is shown and true is returned at once, before
			// the user answers. The view closes only from the Close button's callback.
			if (HasDocuments())
			{
				App.NavigationService.RunOnMainThread(() =>
				{
					App.MessageDialog.AskQuestion(TranslationManager.Translate("message.submission.closeView"), TranslationManager.Translate("close"), TranslationManager.Translate("cancel"), () =>
					{
						base.CloseViewModel();
					}, () =>
					{
						// Cancel
					});
				});
				return Task.FromResult(true);
			}

			return base.CloseViewModel();
		}

		public void ForceCloseViewModel()
		{
			base.CloseViewModel();
		}

		public void AddDocument(Document doc)
		{
			// The default title is built from the user's name and the current count. For Ana Ruiz
			// with only the placeholder present, the first document gets "Ana_Ruiz_1" and the next
			// "Ana_Ruiz_2".
			doc.UpdateTitleIfEmpty(CurrentUser().GetFullNameUnderscore() + "_" + DocumentCount().ToString());
			// Inserts just before the last item, keeping the placeholder at the end.
			Documents.Insert(Documents.Count - 1, doc);
		}

		public void RemoveDocument(Document doc, Action Removed)
		{
			// Documents already sent cannot be removed. For the rest, Removed runs only after the
			// user confirms the erase.
			if (!doc.Sent)
			{
				App.MessageDialog.AskQuestion(TranslationManager.Translate("message.submission.eraseQuestion") + doc.GetDocumentName() + TranslationManager.Translate("message.submission.eraseQuestion2"), TranslationManager.Translate("message.submission.erase"), TranslationManager.Translate("cancel"), () =>
				 {
					 Documents.Remove(doc);
					 Removed();
				 }, () =>
				 {
					// Cancel
				});
			}
		}

		/// <summary>
		/// Index sent with each document. It advances only on success and is kept between submit
		/// attempts, so a retry continues the numbering. With three documents and the second
		/// refused, the first goes as 1, and a retry sends the other two as 2 and 3.
		/// </summary>
		int submissionIndexCounter = 1;

		public void SubmitDocumentsQuestion()
		{
			// Needs at least one real document; with only the placeholder present the command does
			// nothing.
			if (DocumentCount() > 1)
			{
				App.MessageDialog.AskQuestion(TranslationManager.Translate("message.submission.submitQuestion"), TranslationManager.Translate("message.submission.endSubmission"), TranslationManager.Translate("cancel"), () =>
					{
						IsLoading = true;

						Task.Run(async () =>
						{
							var result = await SubmitDocuments();

							App.NavigationService.RunOnMainThread(() =>
							{
								IsLoading = false;
								
								// On success the message callback force-closes the view. Otherwise
								// the sent documents still counted by HasDocuments would trigger
								// the close prompt.
								if (result == true)
								{
									App.MessageDialog.SendMessage(null, TranslationManager.Translate("message.submission.submitCorrect"), () =>
									{
										ForceCloseViewModel();
									});
								}
								else
									App.MessageDialog.SendMessage(null, TranslationManager.Translate("message.submission.errorOnSubmit"));
							});
						});

					}, () =>
					{
						// Cancel
					});
			}
		}

		private async Task<bool> SubmitDocuments()
		{
			var dataConnector = new WSConnector(CurrentUser());

			var cont = true;

			// Stops at the first exception or refused document, which is left unsent and makes the
			// result false. Documents already Sent are skipped, so a retry sends only the rest.
			var iterator = Documents.GetEnumerator();
			while (cont && iterator.MoveNext())
			{
				var currentDoc = iterator.Current;
				// The placeholder is never sent, and a document is skipped once it is marked Sent.
				if (!currentDoc.IsAddDocumentWildcard() && currentDoc.Sent == false)
				{
					try
					{
						var response = await dataConnector.SubmitDocument(ChannelManager.GetChannelGuid(), ChatMessage.SubmissionColumnConfigGuid, ChatMessage.Guid, currentDoc, submissionIndexCounter);

						if (response.IsSuccess())
						{
							currentDoc.Sent = true;
							submissionIndexCounter++;
						}
						else
							cont = false;
					}
					catch (Exception ex)
					{
						SentryManager.CaptureException(ex);
						cont = false;
					}
				}
			}

			return cont;
		}
	}
}
