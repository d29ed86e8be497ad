/*
 * Title and version of an assembly: the title comes from its AssemblyTitle attribute, else from
 * its name.
 */
using System.Reflection;

namespace MobileNfcReader.Gui.ViewModels
{
    public class AssemblyInfoViewModel : ViewModel
    {
        public AssemblyInfoViewModel(Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            AssemblyTitleAttribute title = assembly.GetCustomAttribute<AssemblyTitleAttribute>();

            Title = (title != null && !string.IsNullOrEmpty(title.Title)) ? title.Title : name.Name;
            Version = name.Version.ToString();
        }

        public string Title { get; private set; }

        public string Version { get; private set; }
    }

    /// <summary>
    /// The about window's model: the title and version of the program itself.
    /// </summary>
    public class AboutViewModel : AssemblyInfoViewModel
    {
        public AboutViewModel() : base(typeof(App).Assembly)
        {
        }
    }
}
