using System;
using System.Configuration;

namespace PrinoVex
{
    /// <summary>
    /// The readers' switches: each reads the appSetting of its own name, with a default when it is not set.
    /// </summary>
    public static class ConfigurationSettings
    {
        public static bool IsGPTSupported { get { return GetBoolean("IsGPTSupported", true); } }
        public static bool IsFAT16Supported { get { return GetBoolean("IsFAT16Supported", true); } }
        public static bool IsDataBaseMode { get { return GetBoolean("IsDataBaseMode", true); } }
        public static bool IsRecycledBinFileNameShown { get { return GetBoolean("IsRecycledBinFileNameShown", true); } }
        public static bool IsCSVReportGeneratedForFAT32 { get { return GetBoolean("IsCSVReportGeneratedForFAT32", false); } }
        public static bool IsCSVReportGeneratedForexFAT { get { return GetBoolean("IsCSVReportGeneratedForexFAT", false); } }
        public static bool IsErrorReportsGenerated { get { return GetBoolean("IsErrorReportsGenerated", false); } }
        public static bool IsExFATRootDirectoryStartClusterSet { get { return GetBoolean("IsExFATRootDirectoryStartClusterSet", false); } }

        /// <summary>
        /// Cluster at which the exFAT root directory is read when IsExFATRootDirectoryStartClusterSet is on.
        /// </summary>
        public static long ExFATRootDirectoryStartCluster { get { return GetInt64("ExFATRootDirectoryStartCluster", 2); } }

        /// <summary>
        /// Bytes searched for the trailer of a carved file.
        /// </summary>
        public static long MaxSizeForCarving { get { return GetInt64("MaxSizeForCarving", 104857600); } }

        /// <summary>
        /// The current date and time in a form that is valid in a file name.
        /// </summary>
        public static string GetDateTimeForReports()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
        }

        private static bool GetBoolean(string name, bool defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? defaultValue : bool.Parse(value);
        }

        private static long GetInt64(string name, long defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? defaultValue : long.Parse(value);
        }
    }
}
