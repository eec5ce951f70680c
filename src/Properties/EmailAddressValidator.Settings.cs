/*
 * Exposes the application-scoped settings through one shared synchronized instance, including two
 * licensing service addresses; the second is read by the generated SOAP client constructor.
 */
namespace ValmeRio.ASPNET.Components.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The default address applies when configuration supplies none; being marked as a web
        /// service URL, it can be overridden in the configuration file.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://webservices.licensing-vendor.example/webservices/klicenseservice.asmx")]
        public string ValmeRio_EmailAddressValidator_com_valmerio_www_KLicenseService {
            get {
                return ((string)(this["ValmeRio_EmailAddressValidator_com_valmerio_www_KLicenseService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://webservices.licensing-vendor.example/webservices/klicenseservice.asmx")]
        public string ValmeRio_EmailAddressValidator_com_fenvilix_webservices_KLicenseService {
            // Both properties default to the same address, so the fallback client contacts the
            // same endpoint unless configuration changes one of them.
            get {
                return ((string)(this["ValmeRio_EmailAddressValidator_com_fenvilix_webservices_KLicenseService"]));
            }
        }
    }
}
