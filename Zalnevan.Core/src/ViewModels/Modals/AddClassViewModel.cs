/*
 * Drives a modal that redeems an invitation code. AddUserToClass checks the code and sends it
 * upper-cased to WSConnector.AcceptUser with three callbacks. The first stores the name, Guid and
 * type returned for the code, the second handles completion, and the third maps HTTP errors to
 * messages. The confirmation command asks the user and then calls AddUserToClass again, this time
 * passing the Guid the first callback stored. A busy flag keeps two requests from overlapping.
 */
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Zalnevan.Core.ViewModels.Modals
{
    public class AddClassViewModel : BaseViewModel
	{
		private string _token;
		public string Token
		{
			get { return _token; }
			set
			{
				_token = value;
				RaisePropertyChanged(nameof(Token));
			}
		}

		private string _userName;
		public string UserName
		{
			get { return _userName; }
			set
			{
				_userName = value;
				RaisePropertyChanged(nameof(UserName));
			}
		}

		private int _userType;
		public int UserType
		{
			get { return _userType; }
			set
			{
				_userType = value;
				RaisePropertyChanged(nameof(UserType));
			}
		}

		private string _guid;
		public string Guid
		{
			get { return _guid; }
			set
			{
				_guid = value;
				RaisePropertyChanged(nameof(Guid));
			}
		}

		/// <summary>
		/// The getter always reports true. The setter ignores its value and only raises change
		/// notification, so bound views re-read the property when a code is accepted.
		/// </summary>
		public bool CodeAccepted
		{
			get { return true; }
			set
			{
				RaisePropertyChanged(nameof(CodeAccepted));
			}
		}

		/// <summary>
		/// Set while a request is in flight, so repeated taps return early. Each exit path of
		/// AddUserToClass, including every callback, sets it back to false.
		/// </summary>
		private bool _addingUserToClass = false;

		public AddClassViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
		{
			AddUserToClassCommand = new MvxCommand(AddUserToClass);
			ConfirmAddUserToClassCommand = new MvxCommand(ConfirmAndAddUserToClass);
		}

		override public void Prepare(EmptyParameters par)
		{
            // Registers this instance in the MvvmCross IoC container as a singleton, so code that
            // resolves AddClassViewModel gets this open modal.
            Mvx.IoCProvider.RegisterSingleton(this);
		}

		public IMvxCommand AddUserToClassCommand { get; private set; }
		public IMvxCommand ConfirmAddUserToClassCommand { get; private set; }

        public string GetUserTypeText()
        {
            // UserType 2 selects the students title. Any other value, including 0 after SetNulls,
            // falls back to the family title.
            return UserType == 2 ? PersonalizationTypeHelper.StudentsTitle() : PersonalizationTypeHelper.FamilyTitle();
        }

		public string GetUserTypeTextButton()
		{
            // UserType 3 gets a plain activate label. Every other value gets "confirm as" followed
            // by the same title that GetUserTypeText picks.
            if (UserType == 3)
            {
				return TranslationManager.Translate("code.activate");
			}

			return $"{TranslationManager.Translate("code.confirm.as")} {(UserType == 2 ? PersonalizationTypeHelper.StudentsTitle() : PersonalizationTypeHelper.FamilyTitle())}";
		}

		public async void AddUserToClass()
		{
			// Callers do not await this async void method, so this flag is what prevents a second
			// AcceptUser while one is pending.
			if (_addingUserToClass)
				return;

			_addingUserToClass = true;

			if (InternetConnectionAvailable)
			{
				try
				{
					if (Validate())
					{
						IsLoading = true;
						WSConnector connector = new(CurrentUser());
						// The code is sent upper-cased, so "ab12" and "AB12" are the same code.
						// Guid is null until the first callback stores one, after which the
						// confirmed retry sends it.
						await connector.AcceptUser(Token.ToUpper(), (fullName, guid, userType) =>
						{
							IsLoading = false;
							_addingUserToClass = false;
							UserName = fullName;
							UserType = userType;
							Guid = guid;
							CodeAccepted = true;
						}, showBaseGroupMessage =>
						{
							// The licence check runs off the main thread, and the UI updates and
							// closing are then marshalled back onto it.
							Task.Run(async () =>
							{
								await AccountManager.SharedInstance().CheckLicenseNow();

								App.NavigationService.RunOnMainThread(() =>
								{
									IsLoading = false;
									_addingUserToClass = false;
									// A flag of 1 shows the enrollment-done message and closes the
									// modal once it is dismissed; any other value closes at once.
									if (showBaseGroupMessage == 1)
									{
										App.MessageDialog.SendMessage(TranslationManager.Translate("alert"), TranslationManager.Translate("channel.enrollment.done").Replace("{{appname}}", "Zalnevan"), () =>
										{
											CloseViewModel();
										});
									}
									else
										CloseViewModel();
								});
							});
						}, (arg1, code, errorMessage) =>
						{
							IsLoading = false;

							// Maps status and server code to a message. BadRequest with 511 or
							// 512, 531 or 532 gets its own translation, and any other BadRequest
							// code gets the invitation-not-found text. Forbidden with 514 gets the
							// invitation-used text, and everything else goes through ErrorManager.
							switch (arg1)
							{
								case HttpStatusCode.BadRequest:
									switch (code)
									{
										case 512:
										case 511:
											App.MessageDialog.SendMessage(TranslationManager.Translate("addClass_disabled").Replace("{{appname}}", "Zalnevan"), TranslationManager.Translate("alert"));
											break;
										case 531:
											App.MessageDialog.SendMessage(TranslationManager.Translate("addClass.disabled.students"), TranslationManager.Translate("alert"));
											break;
										case 532:
											App.MessageDialog.SendMessage(TranslationManager.Translate("addClass.disabled.parents"), TranslationManager.Translate("alert"));
											break;
										default:
											App.MessageDialog.SendMessage(TranslationManager.Translate("addClass.invitationNotFound"), TranslationManager.Translate("alert"));
											break;
									}
									break;
								case HttpStatusCode.Forbidden:
									switch (code)
									{
										case 514:
											App.MessageDialog.SendMessage(TranslationManager.Translate("addClass.invitationUsed"), TranslationManager.Translate("alert"));
											break;
										default:
											App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromError(arg1, code, errorMessage));
											break;
									}
									break;
								default:
									App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromError(arg1, code, errorMessage));
									break;
							}
							_addingUserToClass = false;
						}, Guid);
					}
					else
						_addingUserToClass = false;
				}
				catch (Exception ex)
				{
					IsLoading = false;
					_addingUserToClass = false;
					// Unexpected exceptions are shown to the user with their message and stack
					// trace.
					App.MessageDialog.SendMessage($"{ex.Message}{Environment.NewLine}{ex.StackTrace.ToString()}");
				}
			}
			else
			{
				_addingUserToClass = false;
				App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
			}
		}

		/// <summary>
		/// Clears the data from an accepted code, so the next AddUserToClass sends a null Guid and
		/// the button text falls back to the family wording.
		/// </summary>
		public void SetNulls()
		{
			Guid = null;
			UserName = null;
			UserType = 0;
		}

		/// <summary>
		/// Used after a code has been accepted. Confirming reruns AddUserToClass with the stored
		/// Guid, and cancelling does nothing.
		/// </summary>
		private void ConfirmAndAddUserToClass()
		{
            string text = "";

            // UserType 3 uses the broadcast question; other types insert the title from
            // GetUserTypeText in place of {{p1}}.
            if (UserType == 3)
            {
				text = TranslationManager.Translate("code.confirm.question.broadcast").Replace("{{appname}}", "Zalnevan");
			}
			else
            {
				text = TranslationManager.Translate("code.confirm.question").Replace("{{p1}}", GetUserTypeText()).Replace("{{appname}}", "Zalnevan");
			}

			App.MessageDialog.AskQuestion(text, TranslationManager.Translate("dialog.action.yes"), TranslationManager.Translate("cancel"), () =>
			{
				AddUserToClass();
			}, () =>
			{
			}, TranslationManager.Translate("alert"));
		}

		private bool Validate()
		{
			// Trimming writes back through the property, so the view shows the trimmed code too.
			if (Token != null)
				Token = Token.Trim();

			Regex isAlphaNumeric = new Regex("^[a-zA-Z0-9]*$");
			if (string.IsNullOrWhiteSpace(Token))
			{
				App.MessageDialog.SendMessage(TranslationManager.Translate("addClass.requiredFields"));
				return false;
			}

			// Only ASCII letters and digits pass. "ab 12" or "ab-12" is rejected with the
			// invitation-not-found message before any request is made.
			if (!isAlphaNumeric.IsMatch(Token))
			{
				App.MessageDialog.SendMessage(TranslationManager.Translate("addClass.invitationNotFound"));
				return false;
			}

			return true;
		}
	}
}
