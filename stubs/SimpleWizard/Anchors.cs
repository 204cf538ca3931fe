// Stand-in for the SimpleWizard program: App.xaml.cs adds the assemblies of these two types to its
// MEF catalogs. They export nothing, so the catalogs find no second IApplicationController or
// IMainView.
namespace SimpleWizard.Presentations.Views
{
    public class MainView
    {
    }
}

namespace SimpleWizard.Applications.Controllers
{
    public class ApplicationController
    {
    }
}
