// Stands in for the intranet host program: the service interfaces it hands to the library.
// Only the members that the library calls are here.
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Wizdom365.BLL.Managers
{
    public interface ILogger
    {
        void Info(string message);
        void Warn(string message);
        void Warn(string message, Exception exception);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IConfigurationManager
    {
        /// <summary>
        /// The host's whole configuration, read with XPath from /Config/... by the library.
        /// </summary>
        XDocument GetWizdomConfiguration(bool reload);
    }

    public interface IAppSettingsManager
    {
        /// <summary>
        /// Throws when the setting does not exist.
        /// </summary>
        string GetAppSetting(string key);
    }

    public enum CacheDuration
    {
        Persist
    }

    public interface ICacheManager
    {
        /// <summary>
        /// Runs the delegate on a miss for key and keeps its result.
        /// </summary>
        Task<T> ExecuteCachedAsync<T>(Func<Task<T>> action, CacheDuration duration, CacheDuration slidingDuration, string key);
    }
}
