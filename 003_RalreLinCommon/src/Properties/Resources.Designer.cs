namespace RalreLin.Common.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RalreLin.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Authentication_BrowserPage {
            get {
                return ResourceManager.GetString("Authentication_BrowserPage", resourceCulture);
            }
        }
        
        internal static string Authentication_ErrorMessage_CommunicationError {
            get {
                return ResourceManager.GetString("Authentication_ErrorMessage_CommunicationError", resourceCulture);
            }
        }
        
        internal static string Authentication_ErrorMessage_ExceededMaximumFailedLogOnTrials {
            get {
                return ResourceManager.GetString("Authentication_ErrorMessage_ExceededMaximumFailedLogOnTrials", resourceCulture);
            }
        }
        
        internal static string Authentication_ErrorMessage_IncorrectPassword {
            get {
                return ResourceManager.GetString("Authentication_ErrorMessage_IncorrectPassword", resourceCulture);
            }
        }
        
        internal static string Authentication_ErrorMessage_NoAccess {
            get {
                return ResourceManager.GetString("Authentication_ErrorMessage_NoAccess", resourceCulture);
            }
        }
        
        internal static string Authentication_ErrorMessage_NoLicence {
            get {
                return ResourceManager.GetString("Authentication_ErrorMessage_NoLicence", resourceCulture);
            }
        }
        
        internal static string Authentication_ErrorMessage_RefreshError {
            get {
                return ResourceManager.GetString("Authentication_ErrorMessage_RefreshError", resourceCulture);
            }
        }
        
        internal static string ConsolidatedText {
            get {
                return ResourceManager.GetString("ConsolidatedText", resourceCulture);
            }
        }
        
        internal static string Document {
            get {
                return ResourceManager.GetString("Document", resourceCulture);
            }
        }
        
        internal static string InAttachment {
            get {
                return ResourceManager.GetString("InAttachment", resourceCulture);
            }
        }
        
        internal static string JudgmentHeader_Text {
            get {
                return ResourceManager.GetString("JudgmentHeader_Text", resourceCulture);
            }
        }
        
        internal static string JudgmentHeader_TextHtmlFormat {
            get {
                return ResourceManager.GetString("JudgmentHeader_TextHtmlFormat", resourceCulture);
            }
        }
        
        internal static string LexApiService_ErrorMessage_ActNotFound {
            get {
                return ResourceManager.GetString("LexApiService_ErrorMessage_ActNotFound", resourceCulture);
            }
        }
        
        internal static string LexApiService_ErrorMessage_JudgmentNotFound {
            get {
                return ResourceManager.GetString("LexApiService_ErrorMessage_JudgmentNotFound", resourceCulture);
            }
        }
        
        public static string LexApiService_ErrorMessage_Unauthorized => ResourceManager.GetString("LexApiService_ErrorMessage_Unauthorized", resourceCulture);

        internal static string LexApiService_ErrorMessage_UnitNotFound {
            get {
                return ResourceManager.GetString("LexApiService_ErrorMessage_UnitNotFound", resourceCulture);
            }
        }
        
        internal static string LexApiService_ErrorMessage_UnknownError {
            get {
                return ResourceManager.GetString("LexApiService_ErrorMessage_UnknownError", resourceCulture);
            }
        }
        
        internal static string LinkAdapter_JudgmentLinkPreview_NoThesis {
            get {
                return ResourceManager.GetString("LinkAdapter_JudgmentLinkPreview_NoThesis", resourceCulture);
            }
        }
        
        internal static string LinkAdapter_JudgmentLinkPreview_ThesisHeader {
            get {
                return ResourceManager.GetString("LinkAdapter_JudgmentLinkPreview_ThesisHeader", resourceCulture);
            }
        }
        
        internal static string LinkAdapter_LinkFormattedChanges {
            get {
                return ResourceManager.GetString("LinkAdapter_LinkFormattedChanges", resourceCulture);
            }
        }
        
        internal static string LinkAdapter_LinkShortQuote {
            get {
                return ResourceManager.GetString("LinkAdapter_LinkShortQuote", resourceCulture);
            }
        }
        
        internal static string LinkChangesAdapter_ActExecuting {
            get {
                return ResourceManager.GetString("LinkChangesAdapter_ActExecuting", resourceCulture);
            }
        }
        
        internal static string LinkChangesAdapter_DocumentChange {
            get {
                return ResourceManager.GetString("LinkChangesAdapter_DocumentChange", resourceCulture);
            }
        }
        
        internal static string LinkChangesAdapter_UnitChange {
            get {
                return ResourceManager.GetString("LinkChangesAdapter_UnitChange", resourceCulture);
            }
        }
        
        internal static string LinkChangesAdapter_UnitRepealed {
            get {
                return ResourceManager.GetString("LinkChangesAdapter_UnitRepealed", resourceCulture);
            }
        }
        
        internal static string SendingEmail_Error_DocumentNotFound {
            get {
                return ResourceManager.GetString("SendingEmail_Error_DocumentNotFound", resourceCulture);
            }
        }
        
        internal static string SendingEmailError {
            get {
                return ResourceManager.GetString("SendingEmailError", resourceCulture);
            }
        }
        
        internal static string SimpleContentFormatterLogic_CantReadUnit {
            get {
                return ResourceManager.GetString("SimpleContentFormatterLogic_CantReadUnit", resourceCulture);
            }
        }
        
        internal static string Thesis_ThesisHeader {
            get {
                return ResourceManager.GetString("Thesis_ThesisHeader", resourceCulture);
            }
        }
    }
}
