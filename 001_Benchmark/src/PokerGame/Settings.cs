/*
 * Exposes the application's user settings through one shared instance. Each persisted property
 * reads and writes the ApplicationSettingsBase indexer under its own name. UserScopedSetting makes
 * the setting per-user, and DefaultSettingValue, where present, supplies the initial value.
 * PlayInstant and Aggresive are ordinary properties held only in memory. ToInt turns a stored port
 * value into an int, treating null and zero as missing.
 */
using PokerGameServer;
using System.Configuration;

namespace PokerGame
{
    public class Settings : ApplicationSettingsBase
    {
        private static Settings _instance;
        /// <summary>
        /// Created on first access and reused afterwards, so all callers share the same loaded
        /// values and pending changes.
        /// </summary>
        public static Settings Current => _instance ?? (_instance = new Settings());

        /// <summary>
        /// Neither this nor Aggresive carries a setting attribute or uses the indexer, so neither
        /// is saved; both start false each run.
        /// </summary>
        public bool PlayInstant { get; set; }

        public bool Aggresive { get; set; }

        #region Server

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool ServerLocalhost
        {
            get
            {
                // The cast expects the stored value to be a bool, which the settings system
                // provides by converting the default text to the property type.
                return (bool)this["ServerLocalhost"];
            }
            set
            {
                this["ServerLocalhost"] = value;
            }
        }

        [UserScopedSetting()]
        public string CustomServer
        {
            get
            {
                return (string)this["CustomServer"];
            }
            set
            {
                this["CustomServer"] = value;
            }
        }
        #endregion

        [UserScopedSetting()]
        public int CustomServerPort
        {
            // A missing or zero value yields 0; a stored value that is not an int goes through
            // Utility.StrToInt.
            get { return ToInt(this["CustomServerPort"], 0); }
            set { this["CustomServerPort"] = value; }
        }

        #region Application Types

        [UserScopedSetting()]
        public string NamePrefix
        {
            get
            {
                return (string)this["NamePrefix"];
            }
            set
            {
                this["NamePrefix"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool PlayRing
        {
            get
            {
                return (bool)this["PlayRing"];
            }
            set
            {
                this["PlayRing"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool PlayNow
        {
            get
            {
                return (bool)this["PlayNow"];
            }
            set
            {
                this["PlayNow"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool PlaySitNGo
        {
            get
            {
                return (bool)this["PlaySitNGo"];
            }
            set
            {
                this["PlaySitNGo"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool PlayMTT
        {
            get
            {
                return (bool)this["PlayMTT"];
            }
            set
            {
                this["PlayMTT"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        public bool ReEntry
        {
            get
            {
                return (bool)this["ReEntry"];
            }
            set
            {
                this["ReEntry"] = value;
            }
        }

        #endregion

        #region Game Variants

        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        public bool VariantTexasHoldEm
        {
            get
            {
                return (bool)this["VariantTexasHoldEm"];
            }
            set
            {
                this["VariantTexasHoldEm"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        public bool VariantOmaha
        {
            get
            {
                return (bool)this["VariantOmaha"];
            }
            set
            {
                this["VariantOmaha"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        public bool Variant7Stud
        {
            get
            {
                return (bool)this["Variant7Stud"];
            }
            set
            {
                this["Variant7Stud"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool MakeDeal
        {
            get
            {
                return (bool)this["MakeDeal"];
            }
            set
            {
                this["MakeDeal"] = value;
            }
        }

        /// <summary>
        /// Examples: ToInt(null, 5) and ToInt(0, 5) return 5, ToInt(7, 5) returns 7; a string or
        /// other type is converted through its ToString text by Utility.StrToInt with the same
        /// default.
        /// </summary>
        public static int ToInt(object value, int defaultValue = 0)
        {
            if (value == null)
                return defaultValue;

            if (value is int)
            {
                int val = (int)value;
                if (val == 0)
                    return defaultValue;
                return val;
            }

            return Utility.StrToInt(value.ToString(), defaultValue);
        }
        #endregion

    }
}
