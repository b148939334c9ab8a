using System.Windows;
using System.Windows.Input;
using hpUIFramework;
using tcshext.Service;

namespace tcshext.Common
{
	/// <summary>
	/// Base for screen view models: localized layout direction, popup tracking shared by all
	/// screens, and the close command.
	/// </summary>
	public abstract class ViewModelBase : NotifyBase
	{
		protected AppHelper _appHelper;
		protected tbmgcpp.dBWorkItem _workItem;
		protected StyleWindow _view;
		/// <summary>
		/// The first character must be a digit or word character. Apostrophes, dots, hyphens and
		/// whitespace are allowed only after it.
		/// </summary>
		public const string FullnamePattern = @"^[0-9\w][0-9'\w\.\-\s]*$";

		static protected Window _popupWindow = null;

		public static readonly DependencyProperty PopupWindowProperty =
			  DependencyProperty.RegisterAttached("PopupWindow", typeof(Window), typeof(ViewModelBase),
			  new FrameworkPropertyMetadata(OnPopupWindowChanged));

		public static void SetPopupWindow(DependencyObject element, Window value)
		{
			element.SetValue(PopupWindowProperty, value);
		}

		public static Window GetPopupWindow(DependencyObject element)
		{
			return (Window)element.GetValue(PopupWindowProperty);
		}

		//bool if this is for Current Backup selection so in TeamcenterFile or TeamcenterLocation viewWindow open we will 
		//not get any error message for not selecting locations in folder
		public static bool BackupSelected
		{
			get;
			set;
		}

		public static void OnPopupWindowChanged(DependencyObject obj,
		  DependencyPropertyChangedEventArgs args)
		{
			// Static, so only the window that last received the attached property is tracked.
			// Anything other than a Window sets it to null.
			_popupWindow = obj as Window;
		}

		private string _Textflowdirection;
		public string Textflowdirection
		{
			get
			{
				// Recomputed from the current culture on every read, so a value assigned through
				// the setter is replaced on the next get.
				if (LocalizationService.Instance.theCurrentCulture() == "ar" || LocalizationService.Instance.theCurrentCulture() == "he")
				{
					_Textflowdirection = "RightToLeft";
				}
				else
				{
					_Textflowdirection = "LeftToRight";
				}
				return _Textflowdirection;
			}
			set
			{
				_Textflowdirection = value;
				OnPropertyChanged("Textflowdirection");
			}
		}
		private string _IsButtonReverse;
		public string IsButtonReverse
		{
			get
			{
				if (LocalizationService.Instance.theCurrentCulture() == "he")
				{
					_IsButtonReverse = "-1";
				}
				else
				{
					_IsButtonReverse = "1";
				}
				return _IsButtonReverse;
			}
			set
			{
				_IsButtonReverse = value;
				OnPropertyChanged("IsButtonReverse");
			}
		}


		public ViewModelBase(AppHelper appHelper)
		{
			_appHelper = appHelper;
		}

		private ICommand _windowClosedCommand;
		public ICommand WindowClosedCommand
		{
			get
			{
				return _windowClosedCommand ??
						 (_windowClosedCommand = new CommandBase(o => { this.WindowClosed(o); }, null));
			}
		}

		/// <summary>
		/// Called when the window is closed, before the application shuts down.
		/// </summary>
		protected virtual void OnClose()
		{
		}

		/// <summary>
		/// On Window close command stop progress and close window.
		/// </summary>
		/// <param name="o">Parameter</param>
		private void WindowClosed(object o)
		{
			OnClose();
			// A close started by code resets the flag and keeps the application running. OnClose
			// still runs in both cases.
			if (_appHelper.CloseWindowByCode)
			{
				_appHelper.CloseWindowByCode = false;
				return;
			}
			Application.Current.Shutdown();
		}
	}
}
