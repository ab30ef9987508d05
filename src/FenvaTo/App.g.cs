#pragma warning disable 1591

namespace FenvaTo {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        public static System.Threading.Tasks.Task mainLoop;

        private bool contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            this.Exit += new System.Windows.ExitEventHandler(this.Application_Exit);
            this.StartupUri = new System.Uri(global::Localization.StringTable.GetString1(), System.UriKind.Relative);
            
            System.Uri resourceLocater = new System.Uri(global::Localization.StringTable.GetString2(), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            FenvaTo.App app = new FenvaTo.App();
            app.InitializeComponent();
            app.Run();
        }
        
        private void Application_Exit(object sender, System.Windows.ExitEventArgs e) {
        }
        
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e) {
            foreach (var vktoscan in FenvaTo.Models.Keyboard.vktoscanlist) {

                if (!FenvaTo.Models.Keyboard.vk_to_scan.ContainsKey(vktoscan.Item1)) FenvaTo.Models.Keyboard.vk_to_scan.Add(vktoscan.Item1, vktoscan.Item2);
                if (!FenvaTo.Models.Keyboard.scan_to_string.ContainsKey(vktoscan.Item2)) FenvaTo.Models.Keyboard.scan_to_string.Add(vktoscan.Item2, vktoscan.Item3);
                if (!FenvaTo.Models.Keyboard.vk_to_string.ContainsKey(vktoscan.Item1)) FenvaTo.Models.Keyboard.vk_to_string.Add(vktoscan.Item1, vktoscan.Item3);
            
            }
        }
    }
}

#pragma warning restore 1591
