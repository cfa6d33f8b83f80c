using System;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Windows;

namespace WPF_fjernkontrol {
    /// <summary>
    /// There is no longer an App.xaml file, but App.cs file.
    /// This is to ensure what compiles are all there are to compile, as the build tasks for the xaml might not be run. (If build in release mode, there might be residual xaml/obj files that doesnt compile successfully)
    /// </summary>
    public class App : Application {
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "8.0.3.0")]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }
        
        [STAThread()]
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "8.0.3.0")]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
