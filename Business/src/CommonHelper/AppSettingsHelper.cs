/*
 * Reads a web.config appSettings value and converts it to T with that type's TypeDescriptor
 * converter under the invariant culture. A missing or blank value throws.
 */
using System;
using System.ComponentModel;
using System.Web.Configuration;

namespace Business.CommonHelper
{
    public static class AppSettingsHelper
    {
        public static T Get<T>(string key)
        {
            var str = WebConfigurationManager.AppSettings[key];
            if (string.IsNullOrWhiteSpace(str))
                throw new Exception(string.Format("Cannot found key '{0}' in file web.config", key));

            return (T)TypeDescriptor.GetConverter(typeof (T)).ConvertFromInvariantString(str);
        }
    }
}
