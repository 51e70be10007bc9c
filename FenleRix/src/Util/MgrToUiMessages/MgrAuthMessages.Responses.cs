using System;
using Calbelia;

namespace FenleRix.Util.MgrToUiMessages
{
    /// <summary>
    /// The manager's reply to an account or backup request: result is the HTTP status of the
    /// account server's answer.
    /// </summary>
    public class GenericHttpResponseMessage : MessageBase
    {
        public HttpStatusCodes result;
    }

    public class UserLoginResponseMessage : GenericHttpResponseMessage
    {
    }

    public class UserInfo
    {
        public String GivenName;
        public String Email;
    }

    public class UserInfoResponseMessage : GenericHttpResponseMessage
    {
        public UserInfo UserInfo;
    }

    public class UserLocaleResponseMessage : GenericHttpResponseMessage
    {
    }

    public class UserVerifyStatusResponseMessage : GenericHttpResponseMessage
    {
    }

    public class EmailSubscriptionStatusResponseMessage : GenericHttpResponseMessage
    {
        public Boolean email_subscription;
    }

    public class DeviceBackupListResponseMessage : GenericHttpResponseMessage
    {
        public String[] BackupPaths;
    }

    /// <summary>
    /// Outcome of one restored item of a backup.
    /// </summary>
    public class ProfilesResult
    {
        public enum ItemType
        {
            PluginData,
        }

        public enum ResultCodes
        {
            NotInInstalledList,
        }

        public String ProfileId;
        public ItemType Type;
        public ResultCodes Result;
    }

    /// <summary>
    /// Reply to a restore request; Token is the token of the request it answers.
    /// </summary>
    public class DeviceRestoreResponseMessage : MessageBase
    {
        public enum RestoreResults
        {
            Success,
            Partial,
            Fail,
        }

        public String Token;
        public RestoreResults RestoreResult;
        public HttpStatusCodes ServerResult;
        public ProfilesResult[] ProfilesResults;
    }

    /// <summary>
    /// The plugins that a restore is about to install, for the restore with this Token.
    /// </summary>
    public class RestorePluginListResponseMessage : MessageBase
    {
        public String Token;
        public String[] Plugins;
    }
}
