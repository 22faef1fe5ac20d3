using Business.CommonHelper;

namespace Business.Helpers
{
    /// <summary>
    /// Settings of the stock reports, read from appSettings.
    /// </summary>
    public class Configculi
    {
        public static readonly Configculi GetConfigCuLi = new Configculi();

        /// <summary>
        /// Most transactions one search of the stock index returns (appSettings ElasticCountSize).
        /// </summary>
        public int ElasticCountSize => AppSettingsHelper.Get<int>("ElasticCountSize");
    }
}
