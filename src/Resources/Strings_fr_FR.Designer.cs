namespace DownloadManager.Resources {
    /// <summary>
    ///   Uma classe de recurso fortemente tipada, para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Esta classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str, ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings_fr_FR {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings_fr_FR() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DownloadManager.Resources.Strings-fr-FR", typeof(Strings_fr_FR).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam essa classe de recurso fortemente tipada.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ButtonCancel {
            get {
                return ResourceManager.GetString("ButtonCancel", resourceCulture);
            }
        }
        
        internal static string ButtonOK {
            get {
                return ResourceManager.GetString("ButtonOK", resourceCulture);
            }
        }
        
        internal static string ButtonPause {
            get {
                return ResourceManager.GetString("ButtonPause", resourceCulture);
            }
        }
        
        internal static string ButtonPlay {
            get {
                return ResourceManager.GetString("ButtonPlay", resourceCulture);
            }
        }
        
        internal static string ButtonPlayOffline {
            get {
                return ResourceManager.GetString("ButtonPlayOffline", resourceCulture);
            }
        }
        
        internal static string ButtonResume {
            get {
                return ResourceManager.GetString("ButtonResume", resourceCulture);
            }
        }
        
        internal static string ButtonRetry {
            get {
                return ResourceManager.GetString("ButtonRetry", resourceCulture);
            }
        }
        
        internal static string ButtonUpdate {
            get {
                return ResourceManager.GetString("ButtonUpdate", resourceCulture);
            }
        }
        
        internal static string DownloadDLC {
            get {
                return ResourceManager.GetString("DownloadDLC", resourceCulture);
            }
        }
        
        internal static string DownloaderTitle {
            get {
                return ResourceManager.GetString("DownloaderTitle", resourceCulture);
            }
        }
        
        internal static string DownloadGamePatch {
            get {
                return ResourceManager.GetString("DownloadGamePatch", resourceCulture);
            }
        }
        
        internal static string DownloadLauncherPatch {
            get {
                return ResourceManager.GetString("DownloadLauncherPatch", resourceCulture);
            }
        }
        
        internal static string DownloadSCUIPatch {
            get {
                return ResourceManager.GetString("DownloadSCUIPatch", resourceCulture);
            }
        }
        
        internal static string ErrorBadCRC {
            get {
                return ResourceManager.GetString("ErrorBadCRC", resourceCulture);
            }
        }
        
        internal static string ErrorBadXML {
            get {
                return ResourceManager.GetString("ErrorBadXML", resourceCulture);
            }
        }
        
        internal static string ErrorError {
            get {
                return ResourceManager.GetString("ErrorError", resourceCulture);
            }
        }
        
        internal static string ErrorGameRun {
            get {
                return ResourceManager.GetString("ErrorGameRun", resourceCulture);
            }
        }
        
        internal static string ErrorInstalling {
            get {
                return ResourceManager.GetString("ErrorInstalling", resourceCulture);
            }
        }
        
        internal static string ErrorNoDiskSpace {
            get {
                return ResourceManager.GetString("ErrorNoDiskSpace", resourceCulture);
            }
        }
        
        internal static string ErrorNoGame {
            get {
                return ResourceManager.GetString("ErrorNoGame", resourceCulture);
            }
        }
        
        internal static string ErrorNoUAC {
            get {
                return ResourceManager.GetString("ErrorNoUAC", resourceCulture);
            }
        }
        
        internal static string ErrorTransfer {
            get {
                return ResourceManager.GetString("ErrorTransfer", resourceCulture);
            }
        }
        
        internal static string MultipleInstances {
            get {
                return ResourceManager.GetString("MultipleInstances", resourceCulture);
            }
        }
        
        internal static string NoInternet {
            get {
                return ResourceManager.GetString("NoInternet", resourceCulture);
            }
        }
        
        internal static string NoServerConnection {
            get {
                return ResourceManager.GetString("NoServerConnection", resourceCulture);
            }
        }
        
        internal static string StatusCheckingPatch {
            get {
                return ResourceManager.GetString("StatusCheckingPatch", resourceCulture);
            }
        }
        
        internal static string StatusDLQueued {
            get {
                return ResourceManager.GetString("StatusDLQueued", resourceCulture);
            }
        }
        
        internal static string StatusDownloading {
            get {
                return ResourceManager.GetString("StatusDownloading", resourceCulture);
            }
        }
        
        internal static string StatusDownloadingPaused {
            get {
                return ResourceManager.GetString("StatusDownloadingPaused", resourceCulture);
            }
        }
        
        internal static string StatusIdle {
            get {
                return ResourceManager.GetString("StatusIdle", resourceCulture);
            }
        }
        
        internal static string StatusInstalling {
            get {
                return ResourceManager.GetString("StatusInstalling", resourceCulture);
            }
        }
        
        internal static string StatusProgress {
            get {
                return ResourceManager.GetString("StatusProgress", resourceCulture);
            }
        }
        
        internal static string StatusStatus {
            get {
                return ResourceManager.GetString("StatusStatus", resourceCulture);
            }
        }
        
        internal static string StatusUpToDate {
            get {
                return ResourceManager.GetString("StatusUpToDate", resourceCulture);
            }
        }
        
        internal static string SupportLink {
            get {
                return ResourceManager.GetString("SupportLink", resourceCulture);
            }
        }
        
        internal static string UpdateInfo {
            get {
                return ResourceManager.GetString("UpdateInfo", resourceCulture);
            }
        }
        
        internal static string UpdateRequiredInfo {
            get {
                return ResourceManager.GetString("UpdateRequiredInfo", resourceCulture);
            }
        }
        
        internal static string UpdateTitle {
            get {
                return ResourceManager.GetString("UpdateTitle", resourceCulture);
            }
        }
    }
}
