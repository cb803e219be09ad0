/*
 * Settings list models. SettingsItem is a bindable row with a title, an integer type, a
 * notification flag and a language. SettingsLanguageItem pairs a language name and code with its
 * position in a list. In SettingsItem only Title and language raise change events, while type and
 * notificationsON store silently. SettingsLanguageItem raises no events and is filled through its
 * constructor.
 */
using MvvmCross.ViewModels;

namespace Zalnevan.Core.Models
{
	public class SettingsItem : MvxNotifyPropertyChanged
	{
		private string _title; 
		private int _type;
		private bool _notificationsON;
		private string _language;

		public string Title 
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
				RaisePropertyChanged("Title");
			}
		}

		public int type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		/// <summary>
		/// Set without raising a change event, so a bound switch is not refreshed by code that
		/// assigns it.
		/// </summary>
		public bool notificationsON
		{
			get
			{
				return _notificationsON;
			}
			set
			{
				_notificationsON = value;
			}
		}

		public string language
		{
			get
			{
				return _language;
			}
			set
			{
				_language = value;
				RaisePropertyChanged("language");
			}
		}
	}

	public class SettingsLanguageItem
	{
		private string _languageName;
		private string _languageCode;
		private int _languagePosition;

		/// <summary>
		/// The constructor assigns through the public properties; every one of them can still be
		/// reassigned afterwards.
		/// </summary>
		public SettingsLanguageItem(string name, string code, int pos)
		{
			languageName = name;
			languageCode = code;
			languagePosition = pos;
		}

		public string languageName
		{
			get
			{
				return _languageName;
			}
			set
			{
				_languageName = value;
			}
		}

		public string languageCode
		{
			get
			{
				return _languageCode;
			}
			set
			{
				_languageCode = value;
			}
		}

		public int languagePosition
		{
			get
			{
				return _languagePosition;
			}
			set
			{
				_languagePosition = value;
			}
		}

	}
}
