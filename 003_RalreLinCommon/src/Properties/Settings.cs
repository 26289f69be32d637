using System.Collections.Generic;
using System.Configuration;
using RalreLin.Services.Contracts;

namespace RalreLin.Common.Properties
{
    /// <summary>
    /// The add-in's settings, stored per Windows user. Every service address defaults to this
    /// computer (127.0.0.1): the Lex API on port 5080 and the update feed on port 5082.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every setting is read before saving: Mono's provider writes an empty value for a
        /// setting that was not read yet.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                _ = this[property.Name];
            }

            base.Save();
        }

        /// <summary>
        /// Base address of the Lex API, ending with "/".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:5080/api/")]
        public string LexApiUrl
        {
            get => (string)this[nameof(LexApiUrl)];
            set => this[nameof(LexApiUrl)] = value;
        }

        /// <summary>
        /// Address of the Lex web application that "Open Lex" and "Find in Lex" open.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:5080/lex/")]
        public string LexUrl
        {
            get => (string)this[nameof(LexUrl)];
            set => this[nameof(LexUrl)] = value;
        }

        /// <summary>
        /// Address of the update description the updater reads.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:5082/update/update.xml")]
        public string UpdateUrl
        {
            get => (string)this[nameof(UpdateUrl)];
            set => this[nameof(UpdateUrl)] = value;
        }

        [UserScopedSetting]
        public List<ApiDefinition> AddressApiDefinitions
        {
            get => (List<ApiDefinition>)this[nameof(AddressApiDefinitions)];
            set => this[nameof(AddressApiDefinitions)] = value;
        }

        /// <summary>
        /// Name of the file that describes an address source, offered when a source is added from
        /// a file.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("AddressSource.json")]
        public string AddressApiDefinitionFilename => (string)this[nameof(AddressApiDefinitionFilename)];

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BorgEnabled
        {
            get => (bool)this[nameof(BorgEnabled)];
            set => this[nameof(BorgEnabled)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool LexApiEnabled
        {
            get => (bool)this[nameof(LexApiEnabled)];
            set => this[nameof(LexApiEnabled)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DontShowUpdateInfoAboutVersion
        {
            get => (string)this[nameof(DontShowUpdateInfoAboutVersion)];
            set => this[nameof(DontShowUpdateInfoAboutVersion)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentLogin
        {
            get => (string)this[nameof(RecentLogin)];
            set => this[nameof(RecentLogin)] = value;
        }

        [UserScopedSetting]
        public List<string> RecentTemplates
        {
            get => (List<string>)this[nameof(RecentTemplates)];
            set => this[nameof(RecentTemplates)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SettingsUpgraded
        {
            get => (bool)this[nameof(SettingsUpgraded)];
            set => this[nameof(SettingsUpgraded)] = value;
        }

        /// <summary>
        /// The remembered sign-in: the refresh token, encrypted for the Windows user.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RefreshToken
        {
            get => (string)this[nameof(RefreshToken)];
            set => this[nameof(RefreshToken)] = value;
        }

        /// <summary>
        /// The Lex web application's address, always ending with "/".
        /// </summary>
        public string LexCurrentUrl()
        {
            var url = LexUrl ?? string.Empty;
            return url.EndsWith("/") ? url : url + "/";
        }

        public string UpdateCurrentUrl()
        {
            return UpdateUrl;
        }
    }
}
