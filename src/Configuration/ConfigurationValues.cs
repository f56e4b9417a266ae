/*
 * Gathers connection settings and a set of text values into one static-access class. The settings
 * are public mutable fields seeded with defaults, while the text values are loaded from
 * ResourceHost.StringTable by the static constructor and handed out by parameterless getters. The
 * constructor runs once, before the first use of any static member, so every getter sees values
 * that are already loaded. Reading a getter never triggers a reload; it just returns the field
 * filled at type initialization.
 */
using System;

namespace Configuration
{
    /// <summary>
    /// Being internal, the class is reachable only from inside its own assembly, and an instance
    /// would carry no state because every member is static.
    /// </summary>
    internal class ConfigurationValues
    {
        #region Fields

        /// <summary>
        /// These six settings are public static fields and not readonly, so any code in the
        /// assembly can overwrite them at run time and every later reader sees the new value; the
        /// constructor values are only starting defaults.
        /// </summary>
        public static int RetryCount;

        public static int SimplePort;

        public static int DigestPort;

        /// <summary>
        /// Nothing in this class reads IsEnabled, so what its default of false controls is decided
        /// by the code that reads it.
        /// </summary>
        public static bool IsEnabled;

        /// <summary>
        /// The class attaches no unit to this number, so a reader must apply whatever unit the
        /// using code expects.
        /// </summary>
        public static int ConnectionTimeout;

        public static int SimpleSslPort;

        /// <summary>
        /// Being readonly, the text fields cannot be reassigned once the static constructor
        /// finishes, so each getter returns the same string reference on every call.
        /// </summary>
        private static readonly string textValue01;

        private static readonly string textValue02;

        private static readonly string textValue03;

        private static readonly string textValue04;

        private static readonly string textValue05;

        private static readonly string textValue06;

        private static readonly string textValue07;

        private static readonly string textValue08;

        private static readonly string textValue09;

        private static readonly string textValue10;

        /// <summary>
        /// This is the only private value built in code rather than loaded, so it never depends on
        /// the string table.
        /// </summary>
        private static readonly DateTime fileTimeEpoch;

        private static readonly string textValue11;

        private static readonly string textValue12;

        private static readonly string textValue13;

        private static readonly string textValue14;

        private static readonly string textValue15;

        private static readonly string textValue16;

        private static readonly string textValue17;

        private static readonly string textValue18;

        private static readonly string textValue19;

        private static readonly string textValue20;

        private static readonly string textValue21;

        private static readonly string textValue22;

        private static readonly string textValue23;

        private static readonly string textValue24;

        private static readonly string textValue25;

        private static readonly string textValue26;

        private static readonly string textValue27;

        private static readonly string textValue28;

        private static readonly string textValue29;

        private static readonly string textValue30;

        private static readonly string textValue31;

        private static readonly string textValue32;

        private static readonly string textValue33;

        #endregion

        #region Constructors

        /// <summary>
        /// A static constructor runs exactly once, on first access to any static member, and
        /// assigns fields in the order written. If any GetString call throws, the failure surfaces
        /// as a TypeInitializationException, and every later access to the class fails the same
        /// way. One failing lookup therefore makes all settings unreachable, not just one text
        /// value.
        /// </summary>
        static ConfigurationValues()
        {
            // None of the settings is range-checked here, so zero, negative or very large values
            // written later are stored exactly as given.
            RetryCount = 11;
            SimplePort = 389;
            // Holds the same 389 as SimplePort, but is a separate field, so changing one leaves the
            // other as it is.
            DigestPort = 389;
            IsEnabled = false;
            ConnectionTimeout = 30000;
            // This port has its own field and default, so changing SimplePort does not move it.
            SimpleSslPort = 636;
            // The text values are fetched here by numeric resource id rather than written in code.
            // Each getter below returns the string loaded for its own field.
            textValue01 = ResourceHost.StringTable.GetString(13898);
            textValue02 = ResourceHost.StringTable.GetString(13930);
            textValue03 = ResourceHost.StringTable.GetString(13960);
            textValue04 = ResourceHost.StringTable.GetString(13980);
            textValue05 = ResourceHost.StringTable.GetString(14012);
            textValue06 = ResourceHost.StringTable.GetString(14058);
            textValue07 = ResourceHost.StringTable.GetString(14098);
            textValue08 = ResourceHost.StringTable.GetString(14122);
            textValue09 = ResourceHost.StringTable.GetString(14180);
            textValue10 = ResourceHost.StringTable.GetString(14210);
            // new DateTime(1601, 1, 1) is midnight with Kind Unspecified; its Ticks value is
            // 504911232000000000, counted from 0001-01-01. Placing it between the string loads has
            // no effect, because no assignment reads another field.
            fileTimeEpoch = new DateTime(1601, 1, 1);
            textValue11 = ResourceHost.StringTable.GetString(14252);
            textValue12 = ResourceHost.StringTable.GetString(14302);
            textValue13 = ResourceHost.StringTable.GetString(14344);
            textValue14 = ResourceHost.StringTable.GetString(14356);
            textValue15 = ResourceHost.StringTable.GetString(14382);
            textValue16 = ResourceHost.StringTable.GetString(14416);
            textValue17 = ResourceHost.StringTable.GetString(14464);
            textValue18 = ResourceHost.StringTable.GetString(14520);
            textValue19 = ResourceHost.StringTable.GetString(14546);
            textValue20 = ResourceHost.StringTable.GetString(14572);
            textValue21 = ResourceHost.StringTable.GetString(14594);
            textValue22 = ResourceHost.StringTable.GetString(14618);
            textValue23 = ResourceHost.StringTable.GetString(14642);
            textValue24 = ResourceHost.StringTable.GetString(14664);
            textValue25 = ResourceHost.StringTable.GetString(14724);
            textValue26 = ResourceHost.StringTable.GetString(14766);
            textValue27 = ResourceHost.StringTable.GetString(14816);
            textValue28 = ResourceHost.StringTable.GetString(14842);
            textValue29 = ResourceHost.StringTable.GetString(14880);
            textValue30 = ResourceHost.StringTable.GetString(14912);
            textValue31 = ResourceHost.StringTable.GetString(14952);
            textValue32 = ResourceHost.StringTable.GetString(14982);
            textValue33 = ResourceHost.StringTable.GetString(15012);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each getter is a single field read with no lookup or fallback of its own; the string was
        /// fixed when the class was initialized.
        /// </summary>
        public static string GetExcludedAttribute1()
        {
            return textValue01;
        }

        public static string GetExcludedAttribute2()
        {
            return textValue02;
        }

        public static string GetExcludedAttribute3()
        {
            return textValue03;
        }

        public static string GetAccountExpiresAttribute()
        {
            return textValue04;
        }

        public static string GetGeneralizedTimeAttribute()
        {
            return textValue05;
        }

        public static string GetFileTimeAttribute()
        {
            return textValue06;
        }

        public static string GetGuidAttribute()
        {
            return textValue07;
        }

        public static string GetLapsExpirationTimeAttribute()
        {
            return textValue08;
        }

        public static string GetLapsPasswordAttribute()
        {
            return textValue09;
        }

        public static string GetAccountNeverExpiresValue()
        {
            return textValue10;
        }

        /// <summary>
        /// DateTime is a value type, so callers get a copy and cannot alter the stored epoch; for
        /// example, GetFileTimeEpoch().AddTicks(864000000000) yields midnight on 1601-01-02 while
        /// the field stays 1601-01-01.
        /// </summary>
        public static DateTime GetFileTimeEpoch()
        {
            return fileTimeEpoch;
        }

        /// <summary>
        /// The class never applies this format itself; it only returns the loaded text for callers
        /// to use.
        /// </summary>
        public static string GetDateTimeFormat()
        {
            return textValue11;
        }

        public static string GetGeneralizedTimeFormat()
        {
            return textValue12;
        }

        public static string GetNameAttribute()
        {
            return textValue13;
        }

        public static string GetDescriptionAttribute()
        {
            return textValue14;
        }

        public static string GetOperatingSystemAttribute()
        {
            return textValue15;
        }

        public static string GetOperatingSystemVersionAttribute()
        {
            return textValue16;
        }

        public static string GetOperatingSystemServicePackAttribute()
        {
            return textValue17;
        }

        public static string GetWhenCreatedAttribute()
        {
            return textValue18;
        }

        public static string GetWhenChangedAttribute()
        {
            return textValue19;
        }

        public static string GetSidAttribute()
        {
            return textValue20;
        }

        public static string GetPasswordLastSetAttribute()
        {
            return textValue21;
        }

        public static string GetLastLogOffAttribute()
        {
            return textValue22;
        }

        public static string GetLastLogOnAttribute()
        {
            return textValue23;
        }

        /// <summary>
        /// Getters named for images return loaded text exactly like the attribute getters do, and
        /// nothing here checks what that text contains.
        /// </summary>
        public static string GetNotDcImage()
        {
            return textValue24;
        }

        public static string GetDefaultComputerTypeImage()
        {
            return textValue25;
        }

        public static string GetWorkstationImage()
        {
            return textValue26;
        }

        public static string GetDnsHostNameAttribute()
        {
            return textValue27;
        }

        public static string GetDistinguishedNameAttribute()
        {
            return textValue28;
        }

        public static string GetSamAccountNameAttribute()
        {
            return textValue29;
        }

        public static string GetUserAccountControlAttribute()
        {
            return textValue30;
        }

        public static string GetCanonicalNameAttribute()
        {
            return textValue31;
        }

        public static string GetEnabledImage()
        {
            return textValue32;
        }

        /// <summary>
        /// This reads the last field the static constructor assigns, so adding a value means adding
        /// a field, a GetString line in the constructor and a getter together.
        /// </summary>
        public static string GetDisabledImage()
        {
            return textValue33;
        }

        #endregion
    }
}
