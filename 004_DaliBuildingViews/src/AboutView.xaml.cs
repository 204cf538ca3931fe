/*
 * Code-behind for the about view, exported through MEF as IAboutView so the application layer can
 * get it without knowing its concrete type.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Waf.Applications;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for AboutView.xaml
	/// </summary>
    [Export(typeof(IAboutView))]
	public partial class AboutView : IAboutView
	{
		public AboutView()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Exposed through the IView interface so the application layer can set the binding source
        /// without referencing WPF types.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
	}
}
