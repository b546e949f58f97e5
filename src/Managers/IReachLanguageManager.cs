using System.Threading.Tasks;

namespace NoticeboardReachSyncEngine.Managers
{
  /// <summary>
  /// Supplies the app's default language for synced content.
  /// </summary>
  public interface IReachLanguageManager
  {
    /// <summary>
    /// Gets the reach default language.
    /// </summary>
    /// <returns></returns>
    Task<string> GetReachDefaultLanguage();
  }
}
