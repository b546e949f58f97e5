// Stands in for the intranet host program: plain implementations of its services, for the example
// and the tests.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Wizdom365.BLL.Managers
{
    /// <summary>
    /// Writes the level and the message, and the exception when there is one, to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public void Info(string message)
        {
            Write("INFO", message, null);
        }

        public void Warn(string message)
        {
            Write("WARN", message, null);
        }

        public void Warn(string message, Exception exception)
        {
            Write("WARN", message, exception);
        }

        public void Error(string message)
        {
            Write("ERROR", message, null);
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message, exception);
        }

        private static void Write(string level, string message, Exception exception)
        {
            Console.WriteLine(exception == null ? $"{level} {message}" : $"{level} {message} ({exception.GetType().Name}: {exception.Message})");
        }
    }

    /// <summary>
    /// The host's configuration is the XML file whose path the constructor takes. The file is read
    /// on every call, whatever the flag says.
    /// </summary>
    public class ConfigurationManager : IConfigurationManager
    {
        private readonly string _path;

        public ConfigurationManager(string path)
        {
            _path = path;
        }

        public XDocument GetWizdomConfiguration(bool reload)
        {
            return XDocument.Load(_path);
        }
    }

    /// <summary>
    /// App settings are environment variables of the same name.
    /// </summary>
    public class AppSettingsManager : IAppSettingsManager
    {
        public string GetAppSetting(string key)
        {
            var value = Environment.GetEnvironmentVariable(key);
            if (value == null)
            {
                throw new InvalidOperationException($"The app setting {key} is not set");
            }
            return value;
        }
    }

    /// <summary>
    /// Keeps each key's result in memory for the life of the process; the durations are not used.
    /// </summary>
    public class CacheManager : ICacheManager
    {
        private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();

        public async Task<T> ExecuteCachedAsync<T>(Func<Task<T>> action, CacheDuration duration, CacheDuration slidingDuration, string key)
        {
            object cached;
            if (_cache.TryGetValue(key, out cached))
            {
                return (T)cached;
            }
            var result = await action();
            _cache[key] = result;
            return result;
        }
    }
}
