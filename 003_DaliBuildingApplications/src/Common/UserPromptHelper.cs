/*
 * Shows a text prompt through one UserPromptViewModel, fetched lazily from the factory and kept in
 * a static field. The same view model is reused for every call.
 */
using System.ComponentModel.Composition.Hosting;
using DaliBuilding.Applications.ViewModels;

namespace DaliBuilding.Applications.Common
{
	public class UserPromptHelper {
		protected static UserPromptViewModel _UserPromptVM = null;
		protected static object _MainWindow = null;

		public UserPromptHelper() {
		}

		#region Methods
		public static void Initialise(object owner, CompositionContainer container) {
			PrepareDialog();
		}
		/// <summary>
		/// Uses the stored main-window owner.
		/// </summary>
		public static string Prompt(string message) {
			return Prompt(_MainWindow, message);
		}
		public static string Prompt(object owner, string message) {
			PrepareDialog();
			_UserPromptVM.Message = message;
			_UserPromptVM.ShowDialog(owner);
			// A cancelled prompt returns null, so callers can tell it apart from an empty answer.
			if (_UserPromptVM.IsUserCancelled) {
				return null;
			} else {
				return _UserPromptVM.Answer;
			}
		}
		#endregion

		#region Helper private methods
		protected static void PrepareDialog() {
			if (_UserPromptVM == null) {
				_UserPromptVM = ViewModelFactory.DefaultFactory.Get<UserPromptViewModel>();
			}
		}
		#endregion
	}
}
