/*
 * Collects a beta feedback entry or a bug report from two text boxes and up to three drop-down
 * lists, then submits it through CoreUI.Actual.Beta. Every text or selection change runs
 * FieldUpdated, which decides whether the submit button is enabled. A successful submit plays the
 * thank-you storyboard, whose Completed handler closes the enclosing BetaFeedbackDialog and clears
 * the form for reuse. The drop-down lists get their items on Loaded, so CoreUI must be set by
 * then.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FenleRix.Util;
using FenleRix.Models.Common.Options;
using BetaRegistrationCore;

namespace FenleRix.Controls.Beta
{
	public partial class FeedbackForm : UserControl
	{
		#region variables

		private Storyboard _ThanksAndQuitStoryboard;
		private Storyboard _ResetStoryboard;

		private Storyboard _ShowSpinner;
		private Storyboard _HideSpinner;

		/// <summary>
		/// Set on a successful submit and cleared once HideSpinnerStoryboard_Completed has started
		/// the thank-you storyboard.
		/// </summary>
		private bool _Submitted = false;

		#endregion variables

		#region dependency properties
		public static readonly DependencyProperty CoreUIProperty =
		DependencyProperty.Register("CoreUI", typeof(ICoreUI), typeof(FeedbackForm));

		public ICoreUI CoreUI
		{
			get { return (ICoreUI)GetValue(CoreUIProperty); }
			set { SetValue(CoreUIProperty, value); }
		}

		#endregion dependency properties

		#region Observable Collections

		public ObservableCollection<string> Question1 { get; set; }
		public ObservableCollection<string> Question2 { get; set; }
		public ObservableCollection<string> Question3 { get; set; }

		#endregion Observable Collection

		public FeedbackForm()
		{
			InitializeComponent();
			// TryFindResource yields null when a storyboard is absent; each later use checks for
			// null, and Submit_Click then closes the dialog directly.
			_ThanksAndQuitStoryboard = ThankYouGrid.TryFindResource("ThankYouStoryboard") as Storyboard;
			_ResetStoryboard = ThankYouGrid.TryFindResource("ResetStoryboard") as Storyboard;

			_ShowSpinner = LandingContainerGrid.TryFindResource("ShowSpinner") as Storyboard;
			_HideSpinner = LandingContainerGrid.TryFindResource("HideSpinner") as Storyboard;
		}

		#region Click actions

		private void Submit_Click(object sender, RoutedEventArgs e)
		{
			btn_Submit.IsEnabled = false;
			// Without a stored beta email, the "email" option is copied in; if that option is
			// missing or empty, nothing is sent and the button stays disabled until a field change
			// re-enables it.
			if (string.IsNullOrWhiteSpace(CoreUI.Actual.GlobalBetaSettings.BetaEmail))
			{
				var option = CoreUI.Actual.CoreModel.BetaOptions.BetaOptionList.FirstOrDefault(opt => opt.Name.Equals("email"));
				if (option != null && option.Value != "")
				{
					CoreUI.Actual.GlobalBetaSettings.BetaEmail = option.Value;
				}
				else
				{
					return;
				}
			}
			uint result;
			// Q1 indices 5 and 6 build a feedback survey with the category stored as "0" or "1";
			// Q2 and Q3 are ignored here, as dd_Q1_SelectionChanged disables them for these
			// choices.
			if (dd_Q1.SelectedIndex > 4)
			{
				var response = new SurveyFeedback();
				response.Questions[0].AnswerQuestion(tb_Title.TextBoxText);
				response.Questions[1].AnswerQuestion(tb_Description.TextBoxText);
				response.Questions[2].AnswerQuestion((dd_Q1.SelectedIndex - 5).ToString());
				
				result = CoreUI.Actual.Beta.SubmitResponses(CoreUI.Actual.GlobalBetaSettings.BetaEmail, response);
			}
			else
			{
				// Indices 1 to 4 build a bug report; each list subtracts 1 to skip the placeholder
				// at index 0, so Q1 index 3 is stored as "2".
				var response = new SurveyBugReport();
				response.Questions[0].AnswerQuestion(tb_Title.TextBoxText);
				response.Questions[1].AnswerQuestion(tb_Description.TextBoxText);
				response.Questions[2].AnswerQuestion((dd_Q1.SelectedIndex - 1).ToString());
				response.Questions[3].AnswerQuestion((dd_Q2.SelectedIndex - 1).ToString());
				response.Questions[4].AnswerQuestion((dd_Q3.SelectedIndex - 1).ToString());

				result = CoreUI.Actual.Beta.SubmitResponses(CoreUI.Actual.GlobalBetaSettings.BetaEmail, response);
			}
			// Zero counts as success; any other value shows the notification, which FieldUpdated
			// hides again on the next edit.
			if (result == 0)
			{
				_Submitted = true;
				if(_ThanksAndQuitStoryboard != null)
				{
					_ThanksAndQuitStoryboard.Begin();
				}
                else
				{
					Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaFeedbackDialog>(this).Close();
				}
			}
			else
			{
				tb_Notification.Visibility = Visibility.Visible;
			}

		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaFeedbackDialog>(this).Close();
			btn_Submit.IsEnabled = true;
		}

		#endregion Click actions

		#region UserControl actions
		private void ThankYouStoryboard_Completed(object sender, EventArgs e)
		{
			Calbelia.Windows.Media.VisualTreeServices.GetFirstAncestorOfType<BetaFeedbackDialog>(this).Close();
			btn_Submit.IsEnabled = true;
			// Clearing the fields lets the same form be reused. Q2 and Q3 are re-enabled
			// explicitly because setting Q1 to 0 leaves their state untouched in
			// dd_Q1_SelectionChanged.
			tb_Title.TextBoxText = string.Empty;
			tb_Description.TextBoxText = string.Empty;
			dd_Q1.SelectedIndex = 0;
			dd_Q2.IsEnabled = true;
			dd_Q3.SelectedIndex = 0;
			dd_Q3.IsEnabled = true;
			dd_Q2.SelectedIndex = 0;
			sp_Q2.Opacity = 1;
			sp_Q3.Opacity = 1;
			if (_ResetStoryboard != null)
			{
				_ResetStoryboard.Begin();
			}

		}

		private void dd_Q1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The placeholder at index 0 leaves Q2 and Q3 as they were; indices above 4 grey them
			// to 25% opacity, since a feedback survey does not use them.
			if (dd_Q1.SelectedIndex != 0)
			{
				if (dd_Q1.SelectedIndex > 4)
				{
					dd_Q2.IsEnabled = false;
					dd_Q3.IsEnabled = false;
					sp_Q2.Opacity = .25;
					sp_Q3.Opacity = .25;
				}
				else
				{
					dd_Q2.IsEnabled = true;
					dd_Q3.IsEnabled = true;
					sp_Q2.Opacity = 1;
					sp_Q3.Opacity = 1;
				}
			}
			FieldUpdated();
        }

		private void FieldUpdated()
		{
			tb_Notification.Visibility = Visibility.Collapsed;
			// If either text or dd_Q1 is null, the button is left unchanged. Otherwise it is
			// enabled only with at least two characters in each text box and a Q1 choice, plus
			// both Q2 and Q3 for bug-report choices 1 to 4; for example, Q1=2, Q2=1, Q3=0 disables
			// it.
			if(tb_Description.TextBoxText != null && tb_Title.TextBoxText != null && dd_Q1 != null)
			{
				if(tb_Description.TextBoxText.Length > 1 && tb_Title.TextBoxText.Length > 1 && dd_Q1.SelectedIndex != 0)
				{
					if((dd_Q1.SelectedIndex > 4) || (dd_Q2.SelectedIndex != 0 && dd_Q3.SelectedIndex != 0))
					{
						btn_Submit.IsEnabled = true;
						return;
					}
				}
				btn_Submit.IsEnabled = false;
			}
		}
		private void dd_Generic_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FieldUpdated();
		}

		private void tb_Description_TextChanged(object sender, TextChangedEventArgs e)
		{
			FieldUpdated();
		}

		private void tb_Title_TextChanged(object sender, TextChangedEventArgs e)
		{
			FieldUpdated();
		}
		#endregion UserControl actions

		#region Loaded actions

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Index 0 of each list is the SelectOne placeholder, which is why the handlers treat
			// index 0 as no answer; Q1 has seven entries, Q2 five and Q3 four.
			Question1 = new ObservableCollection<string>()
			{
				CoreUI.Actual.TryFindResource("Beta:SelectOne") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ1A1") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ1A2") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ1A3") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ1A4") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ1A5") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ1A6") as string,
			};
			dd_Q1.ItemsSource = Question1;			

			Question2 = new ObservableCollection<string>()
            {
				CoreUI.Actual.TryFindResource("Beta:SelectOne") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ2A1") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ2A2") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ2A3") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ2A4") as string
			};
			dd_Q2.ItemsSource = Question2;

			Question3 = new ObservableCollection<string>()
            {
				CoreUI.Actual.TryFindResource("Beta:SelectOne") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ3A1") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ3A2") as string,
				CoreUI.Actual.TryFindResource("Beta:FeedbackQ3A3") as string
			};
			dd_Q3.ItemsSource = Question3;
		}
		#endregion Loaded actions

		private void HideSpinnerStoryboard_Completed(object sender, EventArgs e)
		{
			// Only a successful submit starts the thank-you storyboard here; the flag is then
			// cleared so later spinner runs do nothing.
			if (_Submitted)
			{
				if (_ThanksAndQuitStoryboard != null)
				{
					_ThanksAndQuitStoryboard.Begin();
				}
				_Submitted = false;
			}
		}
	}
}
