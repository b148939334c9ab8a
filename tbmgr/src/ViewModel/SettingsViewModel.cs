/*
 * Backs the settings screen and its backup and restore dialogs. OnLoadVM pulls each stored
 * preference from TBProxy into backing fields, builds the option lists and hooks licensing
 * updates; after that, bound properties and commands write user changes straight back through
 * TBProxy. Backup and Restore pick a .tsb file, pause command-line listeners and open a modal
 * window that uses this same object as its data context, so BackupNow, RestoreNow and the cancel
 * commands act on state prepared by ShowBackupPopUp or ShowRestorePopUp. Each assignment to
 * BackupPassword rescores it, and the resulting strength enables or clears the confirmation field.
 * While the restore dialog is open, a flag stops the change commands from saving, so loading
 * restored values into bound properties does not write them back.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using hpUIFramework;
using tbmgr.Common;
using tbmgr.Exceptions;
using tbmgr.Model;
using tbmgr.Service;
using tbmgr.View;

namespace tbmgr.ViewModel
{
	/// <summary>
	/// Acts as the data context for the BackupWindow and RestoreWindow it creates, so those windows
	/// share this object's password, file and error-message state.
	/// </summary>
	public class SettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// Filled by GetUserProfileSettings. Where name and email are combined for display, they
		/// are joined with a "\r" between them.
		/// </summary>
		private string _name;
		private string _emailAddress;
		// only true when notifications from restore program moves us from one setting screen from another.  In other words will be true only during the 
		// moments at which we are moving from one setting screen to another in the restore process.  This flag does not apply to times when the user makes changes.
		bool _skipSavingChangesDueToProgramaticModificationsFromRestore;	
		/// <summary>
		/// These hold the raw ints returned by the TBProxy getters. SelectedConfirmation is used as
		/// a list index from 0 to 2 by ConfirmationOption.
		/// </summary>
		int _selectedConfirmation;
		int _selectedAuthentication;
		int _selectedTimeout;
		/// <summary>
		/// ShowUpgrade always sets these two to opposite values, so exactly one of the upgrade link
		/// and the registered text is visible.
		/// </summary>
		Visibility _UpgradeEnabled = Visibility.Collapsed;
		Visibility _RegisteredTextEnabled = Visibility.Collapsed;
		
		/// <summary>
		/// Rebuilt from scratch on each OnLoadVM.
		/// </summary>
		ObservableCollection<Confirmation> _confirmations;
		ObservableCollection<Authentication> _authentications;
		ObservableCollection<int> _timeouts;
		bool _isUsageTracked;
		bool _doNotShowConfirmation;
		bool _doNotShowTrayNotification;
		/// <summary>
		/// Path chosen in the save or open dialog. It is shared by BackupNow and RestoreNow.
		/// </summary>
		string _backupFile;
		string _backupPassword;
		string _backupConfirmPassword;
		string _restorePassword;
		/// <summary>
		/// Assigned only by ShowBackupPopUp and ShowRestorePopUp. The Now and Cancel commands close
		/// whichever window was created last.
		/// </summary>
		BackupWindow _winBackup;
		RestoreWindow _winRestore;
		/// <summary>
		/// Backing field for RES_TBMException_ErrMsg_RestoreBadPSW. RestoreNow sometimes writes it
		/// directly before also setting the property.
		/// </summary>
		string _PasswordErrorMsg;


		private ConfirmationEnum _ConfirmationOption;
		public ConfirmationEnum ConfirmationOption
		{
			get
			{
				// Maps index 0 to ConfirmAutomatically, 1 to ConfirmManually and 2 to
				// RequireVerification. Any other index keeps the last stored value, so a value
				// given to the setter only survives a read while SelectedConfirmation is outside
				// 0..2.
				switch (SelectedConfirmation)
				{
					case 0:
						_ConfirmationOption = ConfirmationEnum.ConfirmAutomatically;
						break;
					case 1:
						_ConfirmationOption = ConfirmationEnum.ConfirmManually;
						break;
					case 2:
						_ConfirmationOption = ConfirmationEnum.RequireVerification; 
						break;
				}
				return _ConfirmationOption;
			}
			set
			{
				_ConfirmationOption = value;
				OnPropertyChanged("ConfirmationOption");
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="appHelper">reference to the app helper</param>
		public SettingsViewModel(AppHelper appHelper) : base(appHelper, ListenerType.CommandLineListener)
		{
			// Registers this instance as the helper's current view model as soon as it is built,
			// but only when a helper was supplied.
			if (_appHelper != null)
			{
				_appHelper.CurrentVM = this;
			}
		}

		public override void OnLoadVM(object o)
		{
			base.OnLoadVM(o);

			// Each load starts with saving enabled, so the change commands persist user edits
			// until a restore dialog is opened.
			_skipSavingChangesDueToProgramaticModificationsFromRestore = false;

			// The out parameters write straight into the backing fields, so no property-change
			// notifications are raised for these loaded values.
			_appHelper.TBProxy.GetConfirmationSetting(out _selectedConfirmation);
			_appHelper.TBProxy.GetAuthenticationSetting(out _selectedAuthentication);
			_appHelper.TBProxy.GetAuthenticationTimeOutSetting(out _selectedTimeout);
			// A stored timeout above 60 is replaced by 15 and written back to both the service and
			// the helper. For example, 90 becomes 15. A value of 0 or below passes through
			// unchanged here.
			if (_selectedTimeout > 60)
			{
				_selectedTimeout = 15;
				_appHelper.TBProxy.SetAuthenticationTimeOutSetting(15);
				_appHelper.Authentimeout = 15;
			}

			_appHelper.TBProxy.GetUsageTrackingSetting(out _isUsageTracked);
			_appHelper.TBProxy.GetMessageBoxConfirmationSetting(out _doNotShowConfirmation);
			_appHelper.TBProxy.GetTrayNotificationSetting(out _doNotShowTrayNotification);
			_appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);
			
			// Items are added in the same order as ConfirmationOption's index switch (automatic,
			// manual, verification), so list position and index agree.
			_confirmations = new ObservableCollection<Confirmation>();
			MakeConfirmations();
			_authentications = new ObservableCollection<Authentication>();
			MakeAuthentications();
			_timeouts = new ObservableCollection<int>();
			MakeTimeouts();


			// listener to listen for licensing events changes
			if ((_appHelper != null) &&
				(_appHelper.TBEventService != null) &&
				(_appHelper.TBEventService.licensingUpdateEventPublisher != null))
			{
				// RemoveAllEvents runs before the subscription. ResumeListeners repeats the same
				// two steps, so both paths register OnLicensingUpdate the same way.
				_appHelper.TBEventService.licensingUpdateEventPublisher.RemoveAllEvents();
				_appHelper.TBEventService.licensingUpdateEventPublisher.licensingUpdateEvent += OnLicensingUpdate;
			}

			// Sets the upgrade and registered visibilities immediately instead of waiting for the
			// first licensing event.
			RefreshLicensingStatus();

			// Clears any restore error text left from an earlier dialog.
			_PasswordErrorMsg = string.Empty;

			_isEnabledConfirm = false;
			// Going through the property, not the field, also clears BackupConfirmPassword and
			// raises the notification for RES_PasswordStrengthText.
			PasswordStrength = PasswordStrengthEnum.Invalid;
		}

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}
		public string EmailAddress
		{
			get { return _emailAddress; }
			set
			{
				_emailAddress = value;
				OnPropertyChanged("EmailAddress");
			}
		}
		public int SelectedConfirmation
		{
			get { return _selectedConfirmation; }
			set
			{
				_selectedConfirmation = value;
				OnPropertyChanged("SelectedConfirmation");
			}
		}
		public int SelectedAuthentication
		{
			get { return _selectedAuthentication; }
			set
			{
				_selectedAuthentication = value;
				OnPropertyChanged("SelectedAuthentication");
			}
		}
		public int SelectedTimeout
		{
			get { return _selectedTimeout; }
			set
			{
				_selectedTimeout = value;
				OnPropertyChanged("SelectedTimeout");
			}
		}
		public ObservableCollection<Confirmation> ConfirmationsList
		{
			get { return _confirmations; }
			set
			{
				_confirmations = value;
				OnPropertyChanged("ConfirmationsList");
			}
		}
		public ObservableCollection<Authentication> AuthenticationsList
		{
			get { return _authentications; }
			set
			{
				_authentications = value;
				OnPropertyChanged("AuthenticationsList");
			}
		}
		public ObservableCollection<int> TimeoutsList
		{
			get { return _timeouts; }
			set
			{
				_timeouts = value;
				OnPropertyChanged("TimeoutsList");
			}
		}
		public bool IsUsageTracked
		{
			get { return _isUsageTracked; }
			set
			{
				_isUsageTracked = value;
				OnPropertyChanged("IsUsageTracked");
			}
		}
		public bool DoNotShowConfirmation
		{
			get { return _doNotShowConfirmation; }
			set
			{
				_doNotShowConfirmation = value;
				OnPropertyChanged("DoNotShowConfirmation");
			}
		}
		public bool DoNotShowTrayNotification
		{
			get { return _doNotShowTrayNotification; }
			set
			{
				_doNotShowTrayNotification = value;
				OnPropertyChanged("DoNotShowTrayNotification");
			}
		}
		public string BackupPassword
		{
			get { return _backupPassword; }
			set
			{
				_backupPassword = value;
				try
				{
					// Rescores on every assignment, which updates PasswordStrength and the confirm
					// box. Any exception is swallowed and leaves the previous strength in place; a
					// null value is one example, since it fails in pwd.ToCharArray.
					CheckPasswordWithDetails(this.BackupPassword);
				}
				catch { }
				OnPropertyChanged("BackupPassword");
			}
		}
		public string BackupConfirmPassword
		{
			get { return _backupConfirmPassword; }
			set
			{
				_backupConfirmPassword = value;
				OnPropertyChanged("BackupConfirmPassword");
			}
		}
		public string RestorePassword
		{
			get { return _restorePassword; }
			set
			{
				_restorePassword = value;
				OnPropertyChanged("RestorePassword");
			}
		}
		public string BackupFile
		{
			get { return _backupFile; }
			set
			{
				_backupFile = value;
				OnPropertyChanged("BackupFile");
			}
		}
		private string _focusPasswordBox;
		/// <summary>
		/// Holds the name of the password box that should take focus. The setter raises a
		/// notification even when the value is unchanged.
		/// </summary>
		public string FocusPasswordBox
		{
			get { return _focusPasswordBox; }
			set
			{
				_focusPasswordBox = value;
				OnPropertyChanged("FocusPasswordBox");
			}
		}

		// implement new password strength convention.

		private PasswordStrengthEnum _passwordStrength; // Current password strength.
		public PasswordStrengthEnum PasswordStrength 
		{
			get{ return _passwordStrength;}
			set
			{
				_passwordStrength = value;
				// An Invalid strength locks the confirmation box and empties it, so a confirmation
				// typed for an earlier password cannot be reused.
				if (_passwordStrength == PasswordStrengthEnum.Invalid)
				{
					IsEnabledConfirm = false;
					BackupConfirmPassword = "";  // clear password confirm field
				}
				else
				{
					IsEnabledConfirm = true;
				}
				OnPropertyChanged("PasswordStrength");
				// RES_PasswordStrengthText is derived from this value, so it gets its own
				// notification here.
				OnPropertyChanged("RES_PasswordStrengthText");
			}
		}
		private bool _isEnabledConfirm;

		public bool IsEnabledConfirm
		{
			get { return _isEnabledConfirm; }
			set
			{
				_isEnabledConfirm = value;
				OnPropertyChanged("IsEnabledConfirm");
			}
		}

		#region methods for initializing collections
		private void MakeConfirmations()
		{
			// Each Confirmation pairs the enum's int value with its localized label. Changing the
			// order here changes which label appears at each index.
			_confirmations.Add(new Confirmation((int)ConfirmationEnum.ConfirmAutomatically, _appHelper.LocalizationService.GetString("SettingsConfirm_Item_ConfAuto")));
			_confirmations.Add(new Confirmation((int)ConfirmationEnum.ConfirmManually, _appHelper.LocalizationService.GetString("SettingsConfirm_Item_ConfManu")));
			_confirmations.Add(new Confirmation((int)ConfirmationEnum.RequireVerification, _appHelper.LocalizationService.GetString("SettingsConfirm_Item_ReqVer")));
		}
		private void MakeAuthentications()
		{
			_authentications.Add(new Authentication((int)AuthenticationEnum.Off, _appHelper.LocalizationService.GetString("SettingsAuth_Off")));
			_authentications.Add(new Authentication((int)AuthenticationEnum.On, _appHelper.LocalizationService.GetString("SettingsAuth_On")));
		}
		/// <summary>
		/// Fixed set of seven choices from 1 to 60. OnLoadVM keeps stored values above 60 out by
		/// resetting them to 15.
		/// </summary>
		private void MakeTimeouts()
		{
			_timeouts.Add(1);
			_timeouts.Add(3);
			_timeouts.Add(5);
			_timeouts.Add(10);
			_timeouts.Add(15);
			_timeouts.Add(30);
			_timeouts.Add(60);
		}

		#endregion
		/// <summary>
		/// Computes a score from pwd and maps it into PasswordStrength. The validity test reads
		/// this.BackupPassword, which the only caller passes in as pwd. Counts per character class,
		/// runs of the same class, repeated letters and three-character sequences feed bonuses and
		/// deductions. The total is clamped to 0..100 and split into strength bands of 20.
		/// </summary>
		private void CheckPasswordWithDetails( string pwd)
		{
			int PasswordLengthScore = 0;
			int UpperLetterScore = 0;
			int LowerLetterScore = 0;
			int NumberScore = 0;
			int SpecialScore = 0;
			int NumberOnlyScore = 0;
			// Starts at 1 and gains one for each letter already seen, compared case-insensitively
			// through the hashtable. The penalty is repeatLetter*(repeatLetter-1), so "aAa"
			// reaches 3 and loses 6 points.
			int repeatLetter = 1;
			Hashtable hashtable = new Hashtable();
			int baseScore = 0;
			// Starts at 1 and grows by one for each digit or char.IsSymbol character seen after
			// the first letter. Punctuation such as '!' is not counted. baseScore copies rsCount-1
			// at every later letter. For "ab12cd", rsCount is 3 after '2', then 'c' sets baseScore
			// to 2, worth +4.
			int rsCount = 1;
			// Class of the previous character: 3 for a digit, 1 for upper case, 2 for lower case,
			// 0 for a symbol or punctuation. A digit right after a digit increments
			// NumberOnlyScore, and an upper after an upper increments UECount. Characters in none
			// of these classes, such as spaces, leave it unchanged.
			int no = 0;
			int UECount = 0;
			int LLCount = 0;
			int hitBingoCount = 0;
			int hitBingoTotalCount = 0;
			string str_bignAlphas = "abcdefghijklmnopqrstuvwxyz";
			string str_smallAlphas = "01234567890";
			int hitAlphasCount = 0;

			foreach (char ch in pwd.ToCharArray())
			{
				if (char.IsDigit(ch))
				{
					NumberScore++;
					if (no == 3)
					{
						NumberOnlyScore++;
					}
					no = 3;
				}
				if (char.IsUpper(ch))
				{
					UpperLetterScore++;
					if (no == 1)
					{
						UECount++;
					}
					no = 1;
				}
				if (char.IsLower(ch))
				{
					LowerLetterScore++;
					if (no == 2)
					{
						LLCount++;
					}
					no = 2;
				}
				if (char.IsSymbol(ch) || char.IsPunctuation(ch))
				{
					// Symbols and punctuation both count as special. Resetting the tracker to 0
					// means the next digit or letter never counts as a repeat of the same class.
					SpecialScore++;
					no = 0;
				}
				if (char.IsLetter(ch))
				{
					if (hashtable.Contains(char.ToLower(ch)))
					{
						repeatLetter = repeatLetter + 1;
					}
					else
					{
						hashtable.Add(char.ToLower(ch), 0);
					}
					if (rsCount > 1)
					{
						baseScore = rsCount - 1;
					}
				}

				// Only counts once at least one letter has appeared. Digits before the first
				// letter do not raise rsCount.
				if ((UpperLetterScore > 0 || LowerLetterScore > 0) && (char.IsDigit(ch) || char.IsSymbol(ch)))
				{
					rsCount++;
				}
			}

			// Loops over the 23 windows from "abc" to "wxy" and looks for each window and its
			// reverse in the lower-cased password. Each window found costs 3 points, so "abcd"
			// matches "abc" and "bcd" for a total of -6.
			for (int m = 0; m < str_bignAlphas.Length - 3; m++)
			{
				string i4 = str_bignAlphas.Substring(m, 3);
				string i5 = strReverse(i4);

				if (pwd.ToLower().IndexOf(i4) != -1 || pwd.ToLower().IndexOf(i5) != -1)
				{
					hitBingoCount++;
					hitBingoTotalCount++;
				}
			}
			// Loops over the eight digit windows from "012" to "789". A window counts if it
			// appears forwards or reversed, so "321" matches through "123".
			for (int m = 0; m < str_smallAlphas.Length - 3; m++)
			{
				string i4 = str_smallAlphas.Substring(m, 3);
				string i5 = strReverse(i4);

				if (pwd.ToLower().IndexOf(i4) != -1 || pwd.ToLower().IndexOf(i5) != -1)
				{
					hitAlphasCount++;
					hitBingoTotalCount++;
				}
			}

			// Every character is worth 4. Each present letter case adds twice the number of
			// characters not in that case.
			PasswordLengthScore = 4 * pwd.Length;
			if ((UpperLetterScore > 0))
			{
				PasswordLengthScore = PasswordLengthScore + ((pwd.Length - UpperLetterScore) * 2);
			}
			if (LowerLetterScore > 0)
			{
				PasswordLengthScore = PasswordLengthScore + (pwd.Length - LowerLetterScore) * 2;
			}
			PasswordLengthScore = PasswordLengthScore + NumberScore * 4;
			PasswordLengthScore = PasswordLengthScore + SpecialScore * 6;
			PasswordLengthScore = PasswordLengthScore + baseScore * 2;

			// One point for a length of at least six, plus one for each character class present.
			// The bonus applies only at 4 or 5 points, adding 8 or 10.
			int TypeNum = 0;
			if (pwd.Length >= 6)
			{
				TypeNum = TypeNum + 1; 
			}
			if (UpperLetterScore > 0)
			{
				TypeNum = TypeNum + 1;
			}
			if (LowerLetterScore > 0)
			{
				TypeNum = TypeNum + 1;
			}
			if (NumberScore > 0)
			{
				TypeNum = TypeNum + 1;
			}
			if (SpecialScore > 0)
			{
				TypeNum = TypeNum + 1;
			}
			if (TypeNum > 3)
			{
				PasswordLengthScore = PasswordLengthScore + TypeNum * 2;
			}
			// A password made only of letters, or only of digits, loses one point per character.
			if (NumberScore == 0 && SpecialScore == 0)
			{
				PasswordLengthScore = PasswordLengthScore - pwd.Length;
			}
			if (NumberScore == pwd.Length)
			{
				PasswordLengthScore = PasswordLengthScore - pwd.Length;
			}
			if (repeatLetter > 1)
			{
				PasswordLengthScore = PasswordLengthScore - repeatLetter * (repeatLetter - 1);
			}
			PasswordLengthScore = PasswordLengthScore - UECount * 2;
			PasswordLengthScore = PasswordLengthScore - NumberOnlyScore * 2;
			PasswordLengthScore = PasswordLengthScore - hitBingoCount * 3;
			PasswordLengthScore = PasswordLengthScore - hitAlphasCount * 3;

			// Implement new Password Strength convention
			if (this.BackupPassword.Length < 6 || Regex.IsMatch(this.BackupPassword, "^[a-zA-Z]{1,}$") ||
				Regex.IsMatch(this.BackupPassword, "^[0-9]{1,}$") || !Regex.IsMatch(this.BackupPassword, "^[\\S]{6,}$"))
			{
				// A password shorter than six characters, made only of letters or only of digits,
				// or containing any whitespace, is Invalid no matter what it scored.
				PasswordStrength = Common.PasswordStrengthEnum.Invalid;
			}
			else
			{
				// Example "Abc123!": 28 for length, +12 and +10 for the two case bonuses, +12 for
				// three digits, +6 for '!' and +10 for five types gives 78. Then -4 for two
				// digit-after-digit pairs, -3 for "abc" and -3 for "123" leave 68, which falls in
				// Strong.
				if (PasswordLengthScore > 100)
				{
					PasswordLengthScore = 100;
				}
				else if (PasswordLengthScore < 0)
				{
					PasswordLengthScore = 0;
				}

				// The bands are 0-19, 20-39, 40-59, 60-79 and 80-100. Clamping above ensures
				// exactly one band matches.
				if (PasswordLengthScore >= 0 && PasswordLengthScore < 20)
				{
					PasswordStrength = PasswordStrengthEnum.VeryWeak;
				}
				else if (PasswordLengthScore >= 20 && PasswordLengthScore < 40)
				{
					PasswordStrength = PasswordStrengthEnum.Weak;
				}
				else if (PasswordLengthScore >= 40 && PasswordLengthScore < 60)
				{
					PasswordStrength = PasswordStrengthEnum.Good;
				}
				else if (PasswordLengthScore >= 60 && PasswordLengthScore < 80)
				{
					PasswordStrength = PasswordStrengthEnum.Strong;
				}
				else if (PasswordLengthScore >= 80 && PasswordLengthScore <= 100)
				{
					PasswordStrength = PasswordStrengthEnum.VeryStrong;
				}
			}
		}

		private string strReverse(string str)
		{
			// Prepends each character, so "abc" becomes "cba". It is used to test descending runs.
			string r = "";
			for (int i = 0; i < str.Length; i++)
			{
				r = str[i] + r;
			}
			return r;
		}

		#region commands

		private ICommand _confirmationChangedCommand;
		public ICommand ConfirmationChangedCommand
		{
			get
			{
				if (_confirmationChangedCommand == null)
				{
					// Built on first access and cached. The other commands below follow the same
					// pattern.
					_confirmationChangedCommand = new CommandBase(
						o => ConfirmationChanged(o), null);
				}
				return _confirmationChangedCommand;
			}
		}
		private void ConfirmationChanged(object o)
		{
			if (_skipSavingChangesDueToProgramaticModificationsFromRestore == true) return;  // if we're in middle of rest, we shouldn't save any changes.
			if (o != null)
			{
				// The parameter must be a boxed int, or the cast throws. The value is saved first.
				// It only updates ConfirmationOption when it matches one of the three enum values.
				int i = (int)o;
				_appHelper.TBProxy.SetConfirmationSetting(i);
				switch (i)
				{
					case (int)ConfirmationEnum.ConfirmAutomatically:
						ConfirmationOption = ConfirmationEnum.ConfirmAutomatically;
						break;
					case (int)ConfirmationEnum.ConfirmManually:
						ConfirmationOption = ConfirmationEnum.ConfirmManually;
						break;
					case (int)ConfirmationEnum.RequireVerification:
						ConfirmationOption = ConfirmationEnum.RequireVerification;
						break;
				}
			}
		}

		private ICommand _authenticationChangedCommand;
		public ICommand AuthenticationChangedCommand
		{
			get
			{
				if (_authenticationChangedCommand == null)
				{
					_authenticationChangedCommand = new CommandBase(
						o => AuthenticationChanged(o), null);
				}
				return _authenticationChangedCommand;
			}
		}
		private void AuthenticationChanged(object o)
		{
			if (_skipSavingChangesDueToProgramaticModificationsFromRestore == true) return;  // if we're in middle of rest, we shouldn't save any changes.
			if (o != null)
			{
				int i = (int)o;
				// Persists the choice and mirrors it into the helper's AuthenON, so the rest of
				// the app sees it without reading the service again.
				_appHelper.TBProxy.SetAuthenticationSetting(i);
				_appHelper.AuthenON = i;
			}
		}

		private ICommand _timeoutChangedCommand;
		public ICommand TimeoutChangedCommand
		{
			get
			{
				if (_timeoutChangedCommand == null)
				{
					_timeoutChangedCommand = new CommandBase(
						o => TimeoutChanged(o), null);
				}
				return _timeoutChangedCommand;
			}
		}
		private void TimeoutChanged(object o)
		{
			if (_skipSavingChangesDueToProgramaticModificationsFromRestore == true) return;  // if we're in middle of rest, we shouldn't save any changes.
			if (o != null)
			{
				int i = (int)o;
				// Persists the timeout and mirrors it into the helper's Authentimeout.
				_appHelper.TBProxy.SetAuthenticationTimeOutSetting(i);
				_appHelper.Authentimeout = i;
			}
		}

		private ICommand _saveNameCommand;
		public ICommand SaveNameCommand
		{
			get
			{
				if (_saveNameCommand == null)
				{
					_saveNameCommand = new CommandBase(
						o => SaveName(o), null);
				}
				return _saveNameCommand;
			}
		}
		private void SaveName(object o)
		{
			if (o != null)
			{
				TextBox textBox = o as TextBox;
				// Text that is empty or only whitespace takes the else branch.
				if (textBox != null && textBox.Text.Trim() != string.Empty)
				{
					string newName = textBox.Text;
					if (IsValidName(newName))
					{
						// Passes null for the email so that only the name is saved. The displayed
						// name and email are updated whatever the result, but the helper's copy
						// changes only when the service reports TBGUI_SUCCESS.
						TBMgrError error = _appHelper.TBProxy.SaveUserProfileSettings(newName, null);
						CurrentUserFullNameEmail = newName + "\r" + this.EmailAddress;
						if (error == TBMgrError.TBGUI_SUCCESS)
						{
							_appHelper.UserFullNameEmail = newName + "\r" + this.EmailAddress;
						}
					}
					else
					{
						_appHelper.CurrentVM = this;
						_appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("Settings_ErrMsg_NameInvalid"));
					}
				}
				else
				{
					_appHelper.CurrentVM = this;
					_appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("Settings_ErrMsg_NameEmpty"));
					// Reloads the stored name so the rejected empty text is replaced by the saved
					// value.
					_appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);
					this.Name = _name;
				}
			}
		}
		private bool IsValidName(string name)
		{
			// Validity depends entirely on FullnamePattern.
			return Regex.IsMatch(name, FullnamePattern);
		}

		private ICommand _usageTrackCommand;
		public ICommand UsageTrackCommand
		{
			get
			{
				if (_usageTrackCommand == null)
				{
					_usageTrackCommand = new CommandBase(
						o => UsageTrack(), null);
				}
				return _usageTrackCommand;
			}
		}
		private void UsageTrack()
		{
			try
			{
				// Sends the backing field's value, which the IsUsageTracked setter has already
				// stored. A TBMException is reported in a message box instead of propagating.
				_appHelper.TBProxy.SetUsageTrackingSetting(_isUsageTracked);
			}
			catch (TBMException ex)
			{
				_appHelper.CurrentVM = this;
				_appHelper.MesgBox.Show(ex.ErrorMesg);
			}
		}


		private ICommand _changeTrayNotificationCommand;
		public ICommand ChangeTrayNotificationCommand
		{
			get
			{
				if (_changeTrayNotificationCommand == null)
				{
					_changeTrayNotificationCommand = new CommandBase(
						o => ChangeTrayNotification(), null);
				}
				return _changeTrayNotificationCommand;
			}
		}
		private void ChangeTrayNotification()
		{
			try
			{
				// Same pattern as UsageTrack, applied to the tray-notification preference.
				_appHelper.TBProxy.SetTrayNotificationSetting(_doNotShowTrayNotification);
			}
			catch (TBMException ex)
			{
				_appHelper.CurrentVM = this;
				_appHelper.MesgBox.Show(ex.ErrorMesg);
			}
		}

		private ICommand _changeConfirmationCommand;
		public ICommand ChangeConfirmationCommand
		{
			get
			{
				if (_changeConfirmationCommand == null)
				{
					_changeConfirmationCommand = new CommandBase(
						o => ChangeConfirmation(), null);
				}
				return _changeConfirmationCommand;
			}
		}
		private void ChangeConfirmation()
		{
			try
			{
				// Same pattern as UsageTrack, applied to the message-box confirmation preference.
				_appHelper.TBProxy.SetMessageBoxConfirmationSetting(_doNotShowConfirmation);
			}
			catch (TBMException ex)
			{
				_appHelper.CurrentVM = this;
				_appHelper.MesgBox.Show(ex.ErrorMesg);
			}
		}

		private ICommand _changeEmailCommand;
		public ICommand ChangeEmailCommand
		{
			get
			{
				if (_changeEmailCommand == null)
				{
					_changeEmailCommand = new CommandBase(
						o => ChangeEmail(), null);
				}
				return _changeEmailCommand;
			}
		}

		/// <summary>
		/// Set by ChangeEmail when it subscribes CloseWaitingWindow. Checked before unsubscribing.
		/// </summary>
		bool _isOutlookEventEnabled = false;
		private void CloseWaitingWindow(object sender, LaunchOutlookEventArgs e)
		{
			// Detaches itself first, so a later launch event does not close a window opened
			// afterwards.
			if (_isOutlookEventEnabled == true)
			{
				OutlookService.Instance.launchOutlookEvent -= CloseWaitingWindow;
			}

			DisposeProcessWindow();
			if (e != null)
			{
				// A null argument only closes the window and leaves ProcessStatus unchanged.
				this.ProcessStatus = e.isSuccess ? ProcessStatusEnum.Success : ProcessStatusEnum.Fail;
			}
		}
		private void ChangeEmail()
		{
			TcDebug.Start(null);
			_appHelper.CurrentVM = this;
			string message = _appHelper.LocalizationService.GetString("SettingsUC_WarningMsg_ChangeEmail");
			// Nothing happens, and no navigation occurs, unless the user accepts the caution
			// message.
			bool bConfirmation = _appHelper.MesgBox.ShowConfirmationCaution(message);
			if (bConfirmation)
			{
				if (_appHelper.TBProxy.SystemHasOutlookInstalled)
				{
					// The Outlook wait sequence only runs when Outlook is present but the add-in
					// is not. With the add-in installed, it navigates straight to WelcomeOutlook.
					if (_appHelper.TBProxy.SystemHasOutlookAddinInstalled == false)
					{
						TBProxy.Instance.ForceOutlookIntegrationCheck();

						if (_appHelper.TBProxy.IsOutlookRunning)
						{
							// The chosen text is what RES_Welcome_Pending returns while the status
							// window is showing.
							_startingOutlookMsg = _appHelper.LocalizationService.GetString("WelcomeSelectionVM_Msg_RestartOutlook");
						}
						else
						{
							_startingOutlookMsg = _appHelper.LocalizationService.GetString("WelcomeSelectionVM_Msg_OutlookStarting");
						}
						// Written to the field, so no change notification is raised for the
						// pending state.
						this._processStatus = ProcessStatusEnum.Pending;
						OutlookService.Instance.launchOutlookEvent += CloseWaitingWindow;
						_isOutlookEventEnabled = true;
						// The order matters: the handler is subscribed, the account fetch starts,
						// the status window is shown, and cancellation is requested once
						// ShowProcessStatusWindow returns.
						tbmgr.Service.OutlookService.Instance.GetOutlookAccountsAsync(this);
						this.ShowProcessStatusWindow();
						tbmgr.Service.OutlookService.Instance.CancelGetOutlookAccount();
					}
					_appHelper.NavTo(AppHelper.ViewID.WelcomeOutlook, null, false);
				}
				else
				{
					//no outlook was found, and add-in not installed - just go to welcome outlook screen for user to check that s/he installed TB with -outlook option
					_appHelper.NavTo(AppHelper.ViewID.Welcome, null, false);
				}
				TcDebug.End((string)null);
			}
		}

        private ICommand _closeProcessMessageWindowCommand;
        public ICommand CloseProcessMessageWindowCommand
        {
            get
            {
                if (_closeProcessMessageWindowCommand == null)
                {
                    _closeProcessMessageWindowCommand = new CommandBase(
                        o => CloseProcessMessageWindow(), null);
                }
                return _closeProcessMessageWindowCommand;
            }
        }
        private void CloseProcessMessageWindow()
        {
            this.DisposeProcessWindow();
            // Resets the status through the field without a notification, so the next run of
            // ChangeEmail starts from Pending.
            this._processStatus = ProcessStatusEnum.Pending;
        }

		private ICommand _backupCommand;
		public ICommand BackupCommand
		{
			get
			{
				if (_backupCommand == null)
				{
					_backupCommand = new CommandBase(
						o => Backup(), null);
				}
				return _backupCommand;
			}
		}

		private void UnsubscribeListeners()
		{
			if ((_appHelper != null) &&
				(_appHelper.TBEventService != null) &&
				(_appHelper.TBEventService.commandLineEventPublisher != null))
			{
				// Clears every command-line handler while a file dialog or popup is open.
				// ResumeListeners restores listening afterwards.
				_appHelper.TBEventService.commandLineEventPublisher.RemoveAllEvents();
			}
		}

		private void Backup()
		{
			// Listeners stay removed until the popup closes, because ShowBackupPopUp does not
			// return until its dialog is closed.
			this.UnsubscribeListeners();

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.DefaultExt = ".tsb"; // Default file extension
			dlg.Filter = "Backup Files (*.tsb)|*.tsb"; // Filter files by extension
			bool? result = dlg.ShowDialog();
			if (result == true)
			{
				// An accepted dialog with an empty file name shows an error instead of opening the
				// password popup.
				if (dlg.FileName != "")
				{
					BackupFile = dlg.FileName;
					ShowBackupPopUp();
				}
				else
				{
					_appHelper.CurrentVM = this;
					_appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("Settings_ErrMsg_FileNameInvalid"));
				}
			}

			ResumeListeners();
		}

		private ICommand _restoreCommand;
		public ICommand RestoreCommand
		{
			get
			{
				if (_restoreCommand == null)
				{
					_restoreCommand = new CommandBase(
						o => Restore(), null);
				}
				return _restoreCommand;
			}
		}
		private void Restore()
		{
			this.UnsubscribeListeners();

			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.DefaultExt = ".tsb"; // Default file extension
			dlg.Filter = "Backup Files (*.tsb)|*.tsb"; // Filter files by extension
			Nullable<bool> result = dlg.ShowDialog();
			if (result == true)
			{
				// Unlike Backup, there is no empty-name check before the restore popup opens.
				BackupFile = dlg.FileName;
				ShowRestorePopUp();
			}

			ResumeListeners();
		}

		private ICommand _backupNowCommand;
		public ICommand BackupNowCommand
		{
			get
			{
				if (_backupNowCommand == null)
				{
					_backupNowCommand = new CommandBase(
						o => BackupNow(), null);
				}
				return _backupNowCommand;
			}
		}
		/// <summary>
		/// Validates step by step and returns at the first failure: strength, then confirm box
		/// enabled, then confirm text present, then match. Only when all pass does it write the
		/// backup.
		/// </summary>
		private void BackupNow()
		{
			// Implement new password strength convention
			if (this.PasswordStrength == PasswordStrengthEnum.Invalid)
			{
				_appHelper.CurrentVM = this;
				_appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("Settings_ErrMsg_BackupPassword"));
				// Clearing the password rescores it as Invalid, which also disables and empties
				// the confirm box.
				this.BackupPassword = "";
				// The final assignment names the box that should take focus. The assignment before
				// it makes the value change even when that name was already current.
				this.FocusPasswordBox = "ConfirmPasswordBox";
				this.FocusPasswordBox = "PasswordBox";
				return;
			}

			// Reached when the strength is valid but the confirm box is still disabled. The first
			// click only unlocks it and moves focus there.
			if (!IsEnabledConfirm) // Enable the confirm password box so the user can enter the password again
			{

				this.IsEnabledConfirm = true;
				this.BackupConfirmPassword = "";
				this.FocusPasswordBox = "PasswordBox";
				this.FocusPasswordBox = "ConfirmPasswordBox";
				return;
			}

			// password must be entered again
			if (this._backupConfirmPassword.Trim() == "")
			{
				this.BackupConfirmPassword = "";
				this.FocusPasswordBox = "PasswordBox";
				this.FocusPasswordBox = "ConfirmPasswordBox";
				return;
			}

			// both passwords must match
			if(_backupPassword != _backupConfirmPassword)
			{
				_appHelper.CurrentVM = this;
				_appHelper.MesgBox.Show(_appHelper.LocalizationService.GetString("Settings_ErrMsg_NotMatchPassword"));
				this.BackupConfirmPassword = "";
				this.FocusPasswordBox = "PasswordBox";
				this.FocusPasswordBox = "ConfirmPasswordBox";
				return;
			}

			try
			{
				_appHelper.TBProxy.BackupTheDB(BackupFile, BackupPassword);
				// The window is closed only after BackupTheDB returns. On a TBMException it stays
				// open and a message box is shown.
				_winBackup.Close();
				//Ensure the home warning is not shown after a successful backup
				HomeWarningVisibility = Visibility.Collapsed;
				// Clearing through the property resets the strength to Invalid and empties the
				// confirm box, ready for the next backup.
				BackupPassword = "";
				BackupConfirmPassword = "";
			}
			catch (TBMException ex)
			{
				_appHelper.CurrentVM = this;
				_appHelper.MesgBox.Show(ex.ErrorMesg);
			}

		}

		private ICommand _restoreNowCommand;
		public ICommand RestoreNowCommand
		{
			get
			{
				if (_restoreNowCommand == null)
				{
					_restoreNowCommand = new CommandBase(
						o => RestoreNow(), null);
				}
				return _restoreNowCommand;
			}
		}
		private void RestoreNow()
		{

			// A null or empty password never reaches the service. The prompt text is shown inline
			// through the error binding instead.
			if (_restorePassword != "" && _restorePassword != null)
			{
				//try to restore
				try
				{
					_appHelper.TBProxy.RestoreThDB(BackupFile, RestorePassword);
					// The restore window closes only after a successful restore. While it was
					// open, the skip flag stays set.
					_winRestore.Close();

					// Reloads every restored value into the backing fields, because the database
					// has just been replaced.
					_appHelper.TBProxy.GetUserProfileSettings(out _name, out _emailAddress);
					_appHelper.UserFullNameEmail = _name + "\r" + _emailAddress;

					_appHelper.TBProxy.GetConfirmationSetting(out _selectedConfirmation);
					_appHelper.TBProxy.GetAuthenticationSetting(out _selectedAuthentication);
					_appHelper.TBProxy.GetAuthenticationTimeOutSetting(out _selectedTimeout);
					// A timeout outside 1..60 is reset to 15 and saved. Otherwise, both the
					// authentication flag and the timeout are handed to the helper.
					if (_selectedTimeout > 60 || _selectedTimeout <= 0)
					{
						_selectedTimeout = 15;
						_appHelper.TBProxy.SetAuthenticationTimeOutSetting(15);
						_appHelper.Authentimeout = 15;
					}
					else
					{
						_appHelper.AuthenON = _selectedAuthentication;
						_appHelper.Authentimeout = _selectedTimeout;
					}
					_appHelper.TBProxy.GetUsageTrackingSetting(out _isUsageTracked);

					// These setters raise notifications so the controls show the restored values.
					// The skip flag keeps the resulting change commands from writing them back.
					this.Name = _name;
					this.EmailAddress = _emailAddress;
					this.SelectedConfirmation = _selectedConfirmation;
					this.SelectedAuthentication = _selectedAuthentication;
					this.SelectedTimeout = _selectedTimeout;
					this.IsUsageTracked = _isUsageTracked;

					// If the restored profile no longer matches the Outlook accounts, the user is
					// told and sent to the WelcomeOutlook screen.
					if (_appHelper.TBProxy.MustChangeProfile())
					{
						string stMessage = _appHelper.LocalizationService.GetString("App_Msg_OutlookAccountsChanged");
						_appHelper.CurrentVM = this;
						_appHelper.MesgBox.Show(stMessage);
						_appHelper.NavTo(AppHelper.ViewID.WelcomeOutlook, null, false);
					}

					// Saves the restored name and email again, including the email that SaveName
					// leaves out.
					_appHelper.TBProxy.SaveUserProfileSettings(_name, _emailAddress);

					//UserProfileFullname did not get updated in title bar after restoring.
					this.CurrentUserFullNameEmail = _name + "\r" + _emailAddress;
				}
				catch (TBMException ex)
				{
					// A bad password is recognised by comparing the exception text with the
					// localized message. It is shown inline so the user can retry in the same
					// window; other errors go to a message box.
					if (ex.ErrorMesg == _appHelper.LocalizationService.GetString("TBMException_ErrMsg_RestoreBadPSW"))
					{
						this._PasswordErrorMsg = _appHelper.LocalizationService.GetString("TBMException_ErrMsg_RestoreBadPSW");
						this.RES_TBMException_ErrMsg_RestoreBadPSW = _appHelper.LocalizationService.GetString("TBMException_ErrMsg_RestoreBadPSW");
					}
					else
					{
						_appHelper.CurrentVM = this;
						_appHelper.MesgBox.Show(ex.ErrorMesg);
					}
				}
			}
			else
			{
				RES_TBMException_ErrMsg_RestoreBadPSW = _appHelper.LocalizationService.GetString("Settings_ErrMsg_InputPassword");
			}
		}

		private ICommand _backupCancelCommand;
		public ICommand BackupCancelCommand
		{
			get
			{
				if (_backupCancelCommand == null)
				{
					_backupCancelCommand = new CommandBase(
						o => BackupCancel(), null);
				}
				return _backupCancelCommand;
			}
		}
		private void BackupCancel()
		{
			// The fields are cleared directly, so no notifications fire and the strength is not
			// recomputed; ShowBackupPopUp resets both fields on the next open.
			_winBackup.Close();
			_backupPassword = "";
			_backupConfirmPassword = "";
		}
        
		private ICommand _restoreCancelCommand;
		public ICommand RestoreCancelCommand
		{
			get
			{
				if (_restoreCancelCommand == null)
				{
					_restoreCancelCommand = new CommandBase(
						o => RestoreCancel(), null);
				}
				return _restoreCancelCommand;
			}
		}
		private void RestoreCancel()
		{
			// Closing the window lets ShowRestorePopUp continue, and it clears the skip flag.
			_winRestore.Close();
		}

		private ICommand _openLicenseCommand;
		public ICommand OpenLicenseCommand
		{
			get
			{
				if (_openLicenseCommand == null)
				{
					_openLicenseCommand = new CommandBase(
						o => OpenTheLicenseWindow(), null);
				}
				return _openLicenseCommand;
			}
		}
		private void OpenTheLicenseWindow()
		{
			_appHelper.OpenLicense(LicenseViewReason.UserClickedUpgrade);
		}

		private ICommand _enterCommand;
		public ICommand PressEnterCommand
		{
			get
			{
				if (_enterCommand == null)
				{
					_enterCommand = new CommandBase(
						o => PressEnterKey(o), null);
				}
				return _enterCommand;
			}
		}
		private void PressEnterKey(object sender)
		{
			// Only acts when the command parameter is this view model; in that case it sends a Tab
			// keystroke.
			if (sender is SettingsViewModel)
			{
				WinIdle.SendTab();
			}
		}

		#endregion

		#region bindings

		public Visibility UpgradeEnabled
		{
			set { _UpgradeEnabled = value; OnPropertyChanged("UpgradeEnabled"); }
			get { return _UpgradeEnabled; }
		}

		public Visibility RegisteredTextEnabled
		{
			set { _RegisteredTextEnabled = value; OnPropertyChanged("RegisteredTextEnabled"); }
			get { return _RegisteredTextEnabled; }
		}

		public bool ShowUpgrade
		{
			set
			{
				// Write-only switch: true shows the upgrade link and hides the registered text,
				// false does the reverse.
				UpgradeEnabled = value ? Visibility.Visible : Visibility.Collapsed;
				RegisteredTextEnabled = value ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		#endregion

		#region language bindings

		public string RES_BackupWin_Title
		{
			// Each RES_ getter asks the localization service on every read. Several of them share
			// one key, such as BackupWin_Title and Common_Button_Cancel.
			get { return _appHelper.LocalizationService.GetString("BackupWin_Title"); }
		}
		public string RES_BackupWin_Prompt
		{
			get { return _appHelper.LocalizationService.GetString("BackupWin_Prompt"); }
		}
		public string RES_BackupWin_Password
		{
			get { return _appHelper.LocalizationService.GetString("Common_Prompt_Password"); }
		}
		public string RES_BackupWin_ConfirmPassword
		{
			get { return _appHelper.LocalizationService.GetString("BackupWin_Prompt_ConfirmPassword"); }
		}
		public string RES_BackupWin_Button_Backup
		{
			get { return _appHelper.LocalizationService.GetString("BackupWin_Button_Backup"); }
		}
		public string RES_BackupWin_Button_Cancel
		{
			get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
		}
        

		public string RES_RestoreWin_Title
		{
			get { return _appHelper.LocalizationService.GetString("RestoreWin_Title"); }
		}
		public string RES_RestoreWin_Prompt
		{
			get { return _appHelper.LocalizationService.GetString("RestoreWin_Prompt"); }
		}
		public string RES_RestoreWin_Password
		{
			get { return _appHelper.LocalizationService.GetString("Common_Prompt_Password"); }
		}
		public string RES_RestoreWin_Button_Restore
		{
			get { return _appHelper.LocalizationService.GetString("RestoreWin_Button_Restore"); }
		}
		public string RES_RestoreWin_Button_Cancel
		{
			get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
		}

		public string RES_SettingUC_Header_Email
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Header_Email"); }
		}
		public string RES_SettingUC_Header_BuRs
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Header_BuRs"); }
		}
		public string RES_SettingUC_Header_About
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Header_About"); }
		}
		public string RES_SettingUC_Label_EmailSetting_Prompt
		{
			get { return _appHelper.LocalizationService.GetString("SettingsUC_Preferences_EmailTips"); }
		}
		public string RES_SettingUC_Label_EmailSetting_UserName
		{
			get { return _appHelper.LocalizationService.GetString("Welcome_FullName"); }
		}
		public string RES_SettingUC_Label_EmailSetting_Eamil
		{
			get { return _appHelper.LocalizationService.GetString("Welcome_EmailAddress"); }
		}
		public string RES_SettingUC_Button_EmailSetting_ChangeEmail
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Button_EmailSetting_ChangeEmail"); }
		}
		public string RES_SettingUC_Label_EmailSetting_NewMemConf
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Label_EmailSetting_NewMemConf"); }
		}
		public string RES_SettingUC_Label_EmailSetting_PeriAuth
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Label_EmailSetting_PeriAuth"); }
		}
		public string RES_SettingUC_Label_EmailSetting_AuthTime
		{
			get { return _appHelper.LocalizationService.GetString("SettingsUC_Preferences_AuthenticationTimeDays"); }
		}
		public string RES_SettingUC_CheckBox_EmailSetting_NotShowConf
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_CheckBox_EmailSetting_NotShowConf"); }
		}
		public string RES_SettingUC_CheckBox_EmailSetting_NotShowTray
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_CheckBox_EmailSetting_NotShowTray"); }
		}
		public string RES_SettingUC_CheckBox_EmailSetting_AnonyTracking
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_CheckBox_EmailSetting_AnonyTracking"); }
		}
		public string RES_BackRest_GroupBox_Header_Backup
		{
			get { return _appHelper.LocalizationService.GetString("BackupWin_Title"); }
		}
		public string RES_BackRest_GroupBox_Header_Restore
		{
			get { return _appHelper.LocalizationService.GetString("RestoreWin_Title"); }
		}
		public string RES_BackRest_Textbox_BackupPrompt
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_BackRest_Textbox_BackupPrompt"); }
		}
		public string RES_BackRest_Textbox_BackupNote
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_BackRest_Textbox_BackupNote"); }
		}
		public string RES_BackRest_Textbox_RestorePrompt
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_BackRest_Textbox_RestorePrompt"); }
		}
		public string RES_BackRest_Textbox_RestoreNote
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_BackRest_Textbox_RestoreNote"); }
		}
		public string RES_BackRest_Button_Restore
		{
			get { return _appHelper.LocalizationService.GetString("RestoreWin_Title"); }
		}
		public string RES_BackRest_Button_Backup
		{
			get { return _appHelper.LocalizationService.GetString("BackupWin_Title"); }
		}
		public string RES_SettingUC_About_ProductName
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_About_ProductName"); }
		}
		public string RES_SettingUC_About_Version
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_About_Version"); }
		}
		public string RES_SettingUC_About_PoweredBy
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_About_Powered"); }
		}
		public string RES_SettingUC_About_Vender
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_About_Vender"); }
		}
		public string RES_SettingUC_About_UpdateToPro
		{
			get { return _appHelper.LocalizationService.GetString("HomeUC_Hyperlink_UpdateToPro"); }
		}
		public string RES_SettingUC_About_ProRegistered
		{
			get { return _appHelper.LocalizationService.GetString("HomeUC_Label_ProRegistered"); }
		}
		public string RES_SettingUC_About_PrivacyStatement
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_About_PrivacyStatement"); }
		}
		public string RES_SettingUC_Abount_AboutTC
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Abount_AboutTC"); }
		}
		public string RES_SettingUC_Abount_Copyright
		{
			get { return _appHelper.LocalizationService.GetString("SettingUC_Abount_Copyright"); }
		}

		public string RES_SettingsWin_Title
		{
			get { return _appHelper.LocalizationService.GetString("Common_Window_Title"); }
		}
		public string RES_SettingsWin_Label_TB
		{
			get { return _appHelper.LocalizationService.GetString("Common_Label_TB"); }
		}
		public string RES_SettingsUC_About_OBSATEC
		{
			get { return _appHelper.LocalizationService.GetString("SettingsUC_About_OBSATEC"); }
		}

		public string RES_Nav_Home
		{
			get
			{
				return _appHelper.LocalizationService.GetString("Common_NavHyperL_Home");
			}

			// The empty setter discards any value, so the getter always returns the localized
			// text.
			set
			{

			}
		}

		public string RES_SettingsUC_Preferences_AutoConf
		{
			get
			{
				return _appHelper.LocalizationService.GetString("SettingsUC_Preferences_AutoConf");
			}
		}
		public string RES_SettingsUC_Preferences_ManualConf
		{
			get
			{
				return _appHelper.LocalizationService.GetString("SettingsUC_Preferences_ManualConf");
			}
		}
		public string RES_SettingsUC_Preferences_Verify
		{
			get
			{
				return _appHelper.LocalizationService.GetString("SettingsUC_Preferences_Verify");
			}
		}

		public string RES_HomeUC_Button_Preferences
		{
			get
			{
				return _appHelper.LocalizationService.GetString("HomeUC_Button_Preferences");
			}
		}
		
		
		public string RES_PasswordStrengthText
		{
			get
			{
				// Recomputed on each read. The PasswordStrength setter raises its notification.
				// Any value outside the six cases yields an empty string.
				switch (PasswordStrength)
				{
					case Common.PasswordStrengthEnum.Invalid:
						return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Invalid");
					case Common.PasswordStrengthEnum.VeryWeak:
						return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_VeryWeak");
					case Common.PasswordStrengthEnum.Weak:
						return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Weak");
					case PasswordStrengthEnum.Good:
						return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Good");
					case PasswordStrengthEnum.Strong:
						return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Strong");
					case PasswordStrengthEnum.VeryStrong:
						return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_VeryStrong");
				}
				return "";
			}
		}		

		// Implement new password strength convention
		public string RES_Settings_BackupPasswordStrength_Invalid
		{
			get
			{
				return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Invalid");
			}
		}
		public string RES_Settings_BackupPasswordStrength_VeryWeak
		{
			get
			{
				return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_VeryWeak");
			}
		}
		public string RES_Settings_BackupPasswordStrength_Weak
		{
			get
			{
				return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Weak");
			}
		}
		public string RES_Settings_BackupPasswordStrength_Good
		{
			get
			{
				return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Good");
			}
		}
		public string RES_Settings_BackupPasswordStrength_Strong
		{
			get
			{
				return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_Strong");
			}
		}
		public string RES_Settings_BackupPasswordStrength_VeryStrong
		{
			get
			{
				return _appHelper.LocalizationService.GetString("Settings_BackupPasswordStrength_VeryStrong");
			}
		}


		/// <summary>
		/// Restored, then db cannot be opened anymore -- remove store to retry
		/// Add RES_TBMException_ErrMsg_RestoreBadPSW
		/// </summary>
		public string RES_TBMException_ErrMsg_RestoreBadPSW
		{
			// Cleared by ShowRestorePopUp each time the restore window opens.
			get { return _PasswordErrorMsg; }
			set
			{
				_PasswordErrorMsg = value;
				OnPropertyChanged("RES_TBMException_ErrMsg_RestoreBadPSW");
			}
		}


		public string licenseVersion
		{
			get
			{

				TBProxy.LicenseType licenceType = TBProxy.LicenseType.LICENCE_FREEMIUM;
				// Queries the license on every read. Standard and Basic get a localized prefix,
				// while Pro and any other type get an empty string. The setter discards values.
				_appHelper.TBProxy.GetLicenceType(out licenceType);

				switch (licenceType)
				{
					case TBProxy.LicenseType.LICENCE_FREEMIUM:
						return _appHelper.LocalizationService.GetString("TBM") + " Standard: ";
					case TBProxy.LicenseType.LICENCE_READER:
						return _appHelper.LocalizationService.GetString("TBM") + " Basic: ";
					case TBProxy.LicenseType.LICENCE_PRO:
						return "";
					default:
						return "";
				}
			}
			set { }
		}


		public string RES_Common_OK
		{
			get { return _appHelper.LocalizationService.GetString("Common_Button_OK"); }
		}

		public string RES_Common_Cancel
		{
			get { return _appHelper.LocalizationService.GetString("Common_Button_Cancel"); }
		}


		/// <summary>
		/// Set by ChangeEmail before the status window opens. Until then it is null.
		/// </summary>
		string _startingOutlookMsg;
		public string RES_Welcome_Pending
		{
			get
			{
                return _startingOutlookMsg;
			}
		}

		public string RES_Welcome_Success
		{
			get
			{
                return "";
			}
		}

		public string RES_Welcome_Fail
		{
			get
			{
                // Reads through LocalizationService.Instance instead of the helper, unlike the
                // other RES_ getters.
                return LocalizationService.Instance.GetString("WelcomeSelectionVM_Msg_OutlookNoAccount");
			}
		}
		#endregion

		/// <summary>
		/// Used to resume any listeners that might have been shut down for the purpose of temporarily saving passwords and restoring
		/// </summary>
		public override void ResumeListeners()
		{
			// After the base class resumes its listeners, the licensing handler is attached again,
			// since the same publisher is cleared on close.
			base.ResumeListeners();

			// listener to listen for licensing events changes
			if ((_appHelper != null) &&
				(_appHelper.TBEventService != null) &&
				(_appHelper.TBEventService.licensingUpdateEventPublisher != null))
			{
				_appHelper.TBEventService.licensingUpdateEventPublisher.RemoveAllEvents();
				_appHelper.TBEventService.licensingUpdateEventPublisher.licensingUpdateEvent += OnLicensingUpdate;
			}
		}

		/// <summary>
		/// Called when user clicked the home icon - clean up/remove events that might cause crashes in MultiFactor/Authenticate dialogs 
		/// </summary>
		protected override void OnClose()
		{
			// Clears the licensing publisher's handlers so OnLicensingUpdate is not invoked after
			// this view closes.
			base.OnClose();

			// ensure the tbproxy is removed from events - just to make sure if TBMgr was crashing in the Unlock - receiving events, and the MessageBox/
			// MultiFactor/Authentiate/LivePreview was showing up - this would ensure the events aren't recieved, and crash is averted.
			if ((_appHelper != null) &&
				(_appHelper.TBEventService != null) &&
				(_appHelper.TBEventService.licensingUpdateEventPublisher != null))
			{
				_appHelper.TBEventService.licensingUpdateEventPublisher.RemoveAllEvents();
			}
		}

		private void OnLicensingUpdate(object sender, EventArgs e)
		{
			// Lets a licensing change made elsewhere update the upgrade and registered visibility
			// while this screen is open.
			RefreshLicensingStatus();
		}

		private void RefreshLicensingStatus()
		{
			TBProxy.LicenseType licenceType = TBProxy.LicenseType.LICENCE_FREEMIUM;
			// Unlike licenseVersion, this call passes true. Free and Reader licenses show the
			// upgrade link; Pro and any other value hide it.
			_appHelper.TBProxy.GetLicenceType(out licenceType, true);

			switch (licenceType)
			{
				case TBProxy.LicenseType.LICENCE_FREEMIUM:
					//show upgrade
					ShowUpgrade = true;
					break;
				case TBProxy.LicenseType.LICENCE_READER:
					//show upgrade
					ShowUpgrade = true;
					break;
				case TBProxy.LicenseType.LICENCE_PRO:
					//don't show upgrade
					ShowUpgrade = false;
					break;
				default:
					ShowUpgrade = false;
					break;

			}
		}

		private void ShowBackupPopUp()
		{
			// Clearing the password first makes the strength Invalid, so the dialog opens with the
			// confirm box locked and empty.
			this.BackupPassword = "";
			this.BackupConfirmPassword = "";

			_winBackup = new BackupWindow();
			_winBackup.DataContext = this;
			// The previous current view is saved so it can be restored after the modal dialog.
			// While the dialog is open, the helper treats the backup window as the running view.
			_winBackup.Owner = _appHelper.TheCurrentRunningView;
			StyleWindow _og = _appHelper.TheCurrentRunningView;
 
			_appHelper.TheCurrentRunningView = _winBackup;
			// Blocks until BackupNow or BackupCancel closes the window.
			_winBackup.ShowDialog();

			// Puts back the view that was running before the popup.
			_appHelper.TheCurrentRunningView = _og;
		}


		private void ShowRestorePopUp()
		{
			// Set before the modal dialog and cleared only after it returns, so every settings
			// change made by RestoreNow inside the dialog skips saving.
			_skipSavingChangesDueToProgramaticModificationsFromRestore = true;
			this.RestorePassword = "";
			this.RES_TBMException_ErrMsg_RestoreBadPSW = string.Empty; // reset error message

			_winRestore = new RestoreWindow();
			_winRestore.DataContext = this;
			_winRestore.Owner = _appHelper.TheCurrentRunningView;
			StyleWindow _og = _appHelper.TheCurrentRunningView;

			_appHelper.TheCurrentRunningView = _winRestore;
			// Blocks until RestoreNow succeeds or RestoreCancel closes the window.
			_winRestore.ShowDialog();

			_appHelper.TheCurrentRunningView = _og;

			// Leaves the restore mode, so later user changes are saved again.
			_skipSavingChangesDueToProgramaticModificationsFromRestore = false;
		}
	}
}
