/*
 * Request messages for device backup, restore and email subscription. Each constructor sets a
 * fixed id and fills the message's fields from its arguments. Classes based on MessageDeviceBase
 * assign the inherited device_id, while the restore request declares its own.
 */
namespace FenleRix.Util
{
    public class SendDeviceBackupMessage : MessageDeviceBase
    {
        public SendDeviceBackupMessage(uint devId)
        {
            id = 4009;
            device_id = devId;
        }
    }

    public class SendDeviceRestoreRequestMessage : MessageBase
    {
        public uint device_id;
        public uint extended_model_id;
        public string path;
        public bool force;
        public string token;

        /// <summary>
        /// IchiLogicHandler.IchiHandler takes devId and extId by ref and may rewrite them, so it
        /// runs before the fields are assigned. extId defaults to 0. The force flag always starts
        /// false, and token is a new GUID string each time a message is built.
        /// </summary>
        public SendDeviceRestoreRequestMessage(uint devId, string backupPath, uint extId = 0)
        {
            id = 4011;
            IchiLogicHandler.IchiHandler(ref devId, ref extId);
            device_id = devId;
            extended_model_id = extId;
            path = backupPath;
            force = false;
            token = System.Guid.NewGuid().ToString();
        }
    }

    public class SendDeviceRestoreAbortRequestMessage : MessageBase
    {
        public string token;

        /// <summary>
        /// The token string is stored as given, and nothing here ties it to a restore request's
        /// token.
        /// </summary>
        public SendDeviceRestoreAbortRequestMessage(string guid)
        {
            id = 4016;
            token = guid;
        }
    }

    public class SendGetDeviceBackupListMessage : MessageDeviceBase
    {
        public SendGetDeviceBackupListMessage(uint devId)
        {
            id = 4010;
            device_id = devId;
        }
    }

    public class SendGetTryUploadBackupMessage : MessageDeviceBase
    {
        public enum AutomaticBackupResons
        {
            DeviceSelector = 4,
            BackupPage = 5,
            UIClosing = 6
        }

        public int backup_event;

        /// <summary>
        /// The enum is cast to its int, so BackupPage becomes 5 in backup_event.
        /// </summary>
        public SendGetTryUploadBackupMessage(uint devId, AutomaticBackupResons backupEvent)
        {
            id = 4013;
            device_id = devId;
            backup_event = (int)backupEvent;
        }
    }

    public class SendGetEmailSubscriptionStatusMessage : MessageBase
    {
        public SendGetEmailSubscriptionStatusMessage()
        {
            id = 4014;
        }
    }

    public class SendEmailSubscriptionStatusMessage : MessageBase
    {
        public bool email_subscription;

        public SendEmailSubscriptionStatusMessage(bool subscriptionStatus)
        {
            id = 4015;
            email_subscription = subscriptionStatus;
        }
    }
}
