using System;
using System.Configuration;
using System.DirectoryServices;
using log4net;

namespace Business.SyncLDAP
{
    /// <summary>
    /// Keeps the VPN accounts in the LDAP directory named by LDAP_PATH (bound as LDAP_USERNAME /
    /// LDAP_PASSWORD) in step with the user accounts; used only when the setting SyncLDAP is true.
    /// Each call returns false when the directory refuses it.
    /// </summary>
    public class LdapHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LdapHelper));

        public DirectoryEntry createDirectoryEntry()
        {
            var settings = ConfigurationManager.AppSettings;
            return new DirectoryEntry(settings["LDAP_PATH"], settings["LDAP_USERNAME"], settings["LDAP_PASSWORD"]);
        }

        public bool CreateUser(string userName, string password, DirectoryEntry directoryEntry, bool isActive)
        {
            return Run(() =>
            {
                var user = directoryEntry.Children.Add("CN=" + userName, "user");
                user.Properties["sAMAccountName"].Value = userName;
                user.Properties["userPassword"].Value = password;
                user.Properties["userAccountControl"].Value = isActive ? 0x200 : 0x202;
                user.CommitChanges();
            });
        }

        /// <summary>
        /// A null or empty password leaves the stored one unchanged.
        /// </summary>
        public bool UpdateUser(string userName, string password, bool isLocked, DirectoryEntry directoryEntry)
        {
            return Run(() =>
            {
                var user = directoryEntry.Children.Find("CN=" + userName, "user");
                if (!string.IsNullOrEmpty(password)) user.Properties["userPassword"].Value = password;
                user.Properties["userAccountControl"].Value = isLocked ? 0x202 : 0x200;
                user.CommitChanges();
            });
        }

        public bool DeleteUser(string userName, DirectoryEntry directoryEntry)
        {
            return Run(() => directoryEntry.Children.Remove(directoryEntry.Children.Find("CN=" + userName, "user")));
        }

        private static bool Run(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
