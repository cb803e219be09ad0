/*
 * Holds one Firestore attachment record (file, event, quiz or payment) and turns its raw stored
 * values into values the app can use. Timestamps, and the culture for the currency, are converted
 * on the first read and then cached in private fields. Type drives the media-type mapping, the
 * local folder and the fallback extension. Source picks how a download URL is fetched: Firebase
 * Storage, a temporary S3 URL from WSConnector, or a payment download URL built from PaymentId.
 * CreateAttachmentFrom builds a new record from a Document after it has been uploaded to Firebase
 * Storage.
 */
using System;
using Plugin.Firebase.Firestore;
using Newtonsoft.Json;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Connectors;
using System.Threading.Tasks;
using static Zalnevan.Core.Enums;
using System.Globalization;

namespace Zalnevan.Core.Models
{
	public class Attachment : BaseFirebaseObject
	{
		/// <summary>
		/// Caches for the lazy getters below; once one holds a value it is not recomputed, even if
		/// the matching long property changes later.
		/// </summary>
		private DateTime? _date;
		private DateTime? _startDate;
		private DateTime? _endDate;
		private DateTime? _paymentDate;
		private DateTime? _paymentPaidDate;
		private CultureInfo _paymentCultureInfo;

		[FirestoreProperty("type")]
		public int Type { get; private set; }

		[FirestoreProperty("source")]
		public int Source { get; private set; }

		[FirestoreProperty("position")]
		public int Position { get; private set; }

		[FirestoreProperty("date")]
		public long DateLong { get; private set; }

		[FirestoreProperty("name")]
		public string Name { get; private set; }

		[FirestoreProperty("extension")]
		public string Extension { get; private set; }

		[FirestoreProperty("file_guid")]
		public string FileGuid { get; private set; }

		[FirestoreProperty("file_type")]
		public int FileType { get; private set; }

		[FirestoreProperty("file_url")]
		public string FileUrl { get; private set; }

		[FirestoreProperty("file_url_thumbnail")]
		public string FileUrlThumbnail { get; private set; }

		[FirestoreProperty("poll_answer_guid")]
		public string PollAnswerGuid { get; private set; }

		[FirestoreProperty("start_date")]
		public long StartDateLong { get; private set; }

		[FirestoreProperty("end_date")]
		public long EndDateLong { get; private set; }

		[FirestoreProperty("answered")]
		public int Answered { get; private set; }

		[FirestoreProperty("confirmation")]
		public int Confirmation { get; private set; }

		[FirestoreProperty("concepte")]
		public string Concept { get; private set; }

		[FirestoreProperty("studentName")]
		public string StudentName { get; private set; }

		[FirestoreProperty("paymentDate")]
		public long PaymentDateLong { get; private set; }

		[FirestoreProperty("paymentPaidDate")]
		public long PaymentPaidDateLong { get; private set; }

		[FirestoreProperty("paymentStatus")]
		public int PaymentStatus { get; private set; }
		[FirestoreProperty("paymentId")]
		public string PaymentId { get; private set; }
		[FirestoreProperty("paymentTotal")]
		public string PaymentTotal { get; private set; }
		[FirestoreProperty("paymentCurrency")]
		public string PaymentCurrency { get; private set; }

		public DateTime? Date
		{
			get
			{
				// A stored value of 0 means the date is unset, so the getter returns null.
				if (!_date.HasValue && DateLong != 0)
				{
					_date = DateTimeExtension.FromTimeStampLong(DateLong);
				}
				return _date;
			}
		}

		public DateTime? StartDate
		{
			get
			{
				if (!_startDate.HasValue && StartDateLong != 0)
				{
					_startDate = DateTimeExtension.FromTimeStampLong(StartDateLong);
				}
				return _startDate;
			}
		}

		public DateTime? EndDate
		{
			get
			{
				if (!_endDate.HasValue && EndDateLong != 0)
				{
					_endDate = DateTimeExtension.FromTimeStampLong(EndDateLong);
				}
				return _endDate;
			}
		}

		public DateTime? PaymentDate
		{
			get
			{
				if (!_paymentDate.HasValue && PaymentDateLong != 0)
				{
					_paymentDate = DateTimeExtension.FromTimeStampLong(PaymentDateLong);
				}
				return _paymentDate;
			}
		}

		public DateTime? PaymentPaidDate
		{
			get
			{
				if (!_paymentPaidDate.HasValue && PaymentPaidDateLong != 0)
				{
					_paymentPaidDate = DateTimeExtension.FromTimeStampLong(PaymentPaidDateLong);
				}
				return _paymentPaidDate;
			}
		}

		public CultureInfo PaymentCultureInfo
		{
			get
			{
				// A null or blank currency code leaves the culture null, and the lookup is tried
				// again on each later read.
				if (_paymentCultureInfo == null && !string.IsNullOrWhiteSpace(PaymentCurrency))
				{
					_paymentCultureInfo = PaymentCurrency.GetCurrencyInfo();
				}
				return _paymentCultureInfo;
			}
		}

		/// <summary>
		/// Date, StartDate and EndDate all get the same current UTC timestamp. Source is always set
		/// to Firebase Storage, and FileGuid and FileType keep their defaults.
		/// </summary>
		public static Attachment CreateAttachmentFrom(Document doc, string fileUrl, string thumbnailUrl = null)
		{
			var attachment = new Attachment();
			attachment.FileUrl = fileUrl;
			attachment.Guid = doc.GUID;
			attachment.Type = doc.GetAttachmentType();
			attachment.Name = doc.GetDocumentName();
			attachment.Extension = doc.Extension;
			attachment.Position = doc.Position;

			// Update attachment date
			attachment.DateLong = DateTime.UtcNow.GetTimestampFirebase();
			attachment.StartDateLong = attachment.DateLong;
			attachment.EndDateLong = attachment.DateLong;

			attachment.Source = (int)AttachmentSourceType.UserFirebaseStorage;

			// A null or empty thumbnail URL leaves FileUrlThumbnail null, so
			// LoadFileThumbnailDownloadUrl falls back to the full file URL.
			if (!string.IsNullOrEmpty(thumbnailUrl))
			{
				attachment.FileUrlThumbnail = thumbnailUrl;
			}

			return attachment;
		}

		/// <summary>
		/// Any Type value without a matching case, including an unknown stored integer, maps to
		/// MediaType.None.
		/// </summary>
		public MediaType GetMediaType()
		{
			switch ((AttachmentType)Type)
			{
				case AttachmentType.Image:
					return MediaType.Picture;
				case AttachmentType.Document:
					return MediaType.Document;
				case AttachmentType.Event:
					return MediaType.Event;
				case AttachmentType.Audio:
					return MediaType.Audio;
				case AttachmentType.Quizz:
					return MediaType.Quizz;
				case AttachmentType.Payment:
					return MediaType.Payment;
			}
			return MediaType.None;
		}

		public bool IsImage()
		{
			return (Type == (int)AttachmentType.Image);
		}

		public bool IsAudio()
		{
			return (Type == (int)AttachmentType.Audio);
		}

		public bool IsDocument()
		{
			return (Type == (int)AttachmentType.Document);
		}

		public bool IsPayment()
		{
			return (Type == (int)AttachmentType.Payment);
		}

		public bool IsEvent()
		{
			return (Type == (int)AttachmentType.Event);
		}

		public bool IsQuizz()
		{
			return (Type == (int)AttachmentType.Quizz);
		}

		public bool IsAmazonS3Source()
		{
			return (Source == (int)AttachmentSourceType.UserS3);
		}

		public bool IsFirebaseStorageSource()
		{
			return (Source == (int)AttachmentSourceType.UserFirebaseStorage);
		}

		public bool IsLink()
		{
			return (FileType == (int)DocumentType.U || FileType == (int)DocumentType.L || FileType == (int)DocumentType.P);
		}

		/// <summary>
		/// For the U, L and P file types the name is returned as it is. Otherwise, for example,
		/// Name "report" with Extension "pdf" gives "report.pdf", and an empty Extension gives just
		/// "report".
		/// </summary>
		public string FileName()
		{
			if (FileType == (int)DocumentType.U || FileType == (int)DocumentType.L || FileType == (int)DocumentType.P)
			{
				return Name;
			}

			if (!string.IsNullOrEmpty(Extension))
			{
				return Name + "." + Extension;
			}

			return Name;
		}

		public string GetLocalStorageFolder()
		{
			if (IsImage())
			{
				return "ZalnevanImages";
			}
			else if (IsAudio())
			{
				return "Audio";
			}
			else
			{
				return "ZalnevanDocuments";
			}
		}

		/// <summary>
		/// Only a null Extension uses the type fallback. An empty Extension is kept, so Guid "a1"
		/// gives "a1.", and for event, quiz or payment types the fallback is also empty.
		/// </summary>
		public string GetLocalStorageName()
		{
			string extension = Extension;
			if (extension == null)
			{
				extension = GetExtensionForType();
			}
			return Guid + "." + extension;
		}

		public string GetLocalThumbnailStorageName()
		{
			string extension = Extension;
			if (extension == null)
			{
				extension = GetExtensionForType();
			}
			// The "thumb" prefix keeps the thumbnail from colliding with the full file stored
			// under the same Guid.
			return "thumb" + Guid + "." + extension;
		}

		/// <summary>
		/// Only audio, picture and document media types have a default extension. All other types
		/// return an empty string.
		/// </summary>
		public string GetExtensionForType()
		{
			var extension = "";
			switch (GetMediaType())
			{
				case MediaType.Audio:
					extension = "m4a";
					break;
				case MediaType.Picture:
					extension = "jpeg";
					break;
				case MediaType.Document:
					extension = "pdf";
					break;
			}

			return extension;
		}

		public bool ThumbnailIsFromStorage()
		{
			return (!string.IsNullOrWhiteSpace(FileUrlThumbnail) && FileUrlThumbnail.Contains("gs://"));
		}

		public bool IsAnswered()
		{
			// Relies on the numeric order of EventNotificationAnswered: every value above Unknowed
			// (Confirmed, Rejected) counts as answered.
			return Answered > (int)EventNotificationAnswered.Unknowed;
		}

		public bool IsConfirmed()
		{
			// Only the exact value 1 counts as confirmed; any other value is treated as not
			// confirmed.
			return Confirmation == 1;
		}

		public string GetEventDate()
		{
			return StartDate.ToShortDateString() + " " + StartDate.ToShortTimeString() + " - " + EndDate.ToShortTimeString();
		}

		public string GetEventQuestionText()
		{
			switch (Answered)
			{
				// Both unanswered states show the confirmation question. Any Answered value
				// outside the four cases returns an empty string.
				case (int)EventNotificationAnswered.UnknowedVeryOld:
				case (int)EventNotificationAnswered.Unknowed:
					return TranslationManager.Translate("event.question.confirmation");
				case (int)EventNotificationAnswered.Confirmed:
					return TranslationManager.Translate("event.confirmation");
				case (int)EventNotificationAnswered.Rejected:
					return TranslationManager.Translate("event.reject");
			}

			return string.Empty;
		}

		public bool IsPaymentPending()
		{
			return PaymentStatus == (int)PaymentStatusType.Pending;
		}

		public bool IsPaymentPaid()
		{
			return PaymentStatus == (int)PaymentStatusType.Paid;
		}

		private string GetPaymentDownloadUrl()
		{ 
			return ConstantsEnvironment.URL_HOST_SYNC_API_COMMUNICATIIONS + "zalnevan-payments/" + PaymentId + "/download";
		}

		/// <summary>
		/// The branches are checked in order. A Firebase source with an empty FileUrl matches none
		/// of them and ends in the EXCEPTION response. The payment URL is built locally and
		/// returned as an already completed task.
		/// </summary>
		public Task<WSStringResponse> LoadFileDownloadUrl()
		{
			if (Source == (int)AttachmentSourceType.UserFirebaseStorage && !string.IsNullOrEmpty(FileUrl))
			{
				return FirebaseManager.Instance.GetFirebaseStorageURLDownloadAsync(FileUrl);
			}
			else if (Source == (int)AttachmentSourceType.UserS3)
			{
				// A new connector is made on each call, using the current account from
				// AccountManager.
				var wsConnector = new WSConnector(AccountManager.SharedInstance().CurrentAccount());
				return wsConnector.GetAmazonS3TemporaryFileURL(FileGuid);
			}
			else if (Source == (int)AttachmentSourceType.Payment)
			{
				var url = GetPaymentDownloadUrl();
				return Task.FromResult(new WSStringResponse(url, WSConnectorResult.SUCCESS));
			}
			return Task.FromResult(new WSStringResponse(null, WSConnectorResult.EXCEPTION));
		}

		public Task<WSStringResponse> LoadFileThumbnailDownloadUrl()
		{
			// A separate thumbnail is fetched only for Firebase Storage sources that have one.
			// Every other case resolves the main file URL instead.
			if (Source == (int)AttachmentSourceType.UserFirebaseStorage && !string.IsNullOrEmpty(FileUrlThumbnail))
			{
				return FirebaseManager.Instance.GetFirebaseStorageURLDownloadAsync(FileUrlThumbnail);
			}

			return LoadFileDownloadUrl();
		}
	}
}
