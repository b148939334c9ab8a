using System;
using System.Linq;
using tbmgcpp;
using tbmgr.Common;

namespace tbmgr.Model
{
    /// <summary>
    /// Model object that wraps a notification object from the TIBCO library interface
    /// </summary>
    public class NotificationRepository : NotifyBase
    {
        /// <summary>
        /// Supported security levels
        /// </summary>
        public enum SecurityLevel
        {
            /// <summary>
            /// None is the default value, so a new notification or TB starts with no severity until
            /// one is assigned.
            /// </summary>
            None,
            Poor,
            Medium,
            Good,
            OptedOut
        };

        /// <summary>
        /// Supported notification types
        /// </summary>
        public enum NotificationType
        {
            /// <summary>
            /// None is 0, and the typed values start at 101, so zero never stands for a real
            /// notification type.
            /// </summary>
            None,
            FatalErrorNotif = 101,
            NormalErrorNotif = 102,
            FolderErrorNotif = 103,
            FileErrorNotif = 104,
            InvitationErrorNotif = 105,
            AcceptanceErrorNotif = 106,
            ConfirmationErrorNotif = 107,
            VerificationErrorNotif = 108,
            InvitationReceivedNotif = 109,
            AcceptanceReceivedNotif = 110,
            ConfirmationReceivedNotif = 111,
            VerificationReceivedNotif = 112
        };

        /// <summary>
        /// Notification ID
        /// </summary>
        private long _ID;
        /// <summary>
        /// Message describing the notification
        /// </summary>
        private string _message;
        /// <summary>
        /// ID of the source entity that spawned this notification.  For example: member, tb, etc
        /// </summary>
        private long _sourceId;
        /// <summary>
        /// Severity of the notification (Poor, Medium, Good)
        /// </summary>
        private SecurityLevel _securityLevel;
        /// <summary>
        /// Notification type (See supported types above)
        /// </summary>
        private NotificationType _type;
        /// <summary>
        /// ID of the TB object that is affected by this notification
        /// </summary>
        private long _tbId;
        /// <summary>
        /// Email address of the entity that spawned this notification
        /// </summary>
        private string _email;

        /// <summary>
        /// Constructor
        /// </summary>
        public NotificationRepository()
        {
        }

        /// <summary>
        /// Convenience method to set the notification
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="type"></param>
        /// <param name="message"></param>
        /// <param name="tbId"></param>
        /// <param name="email"></param>
        public void SetNotification(long sourceId, NotificationType type, string message, long tbId = -1, string email = "")
        {
            // Explanation is set from the same message and is declared outside this file.
            this.SourceId = sourceId;
            this.Message = message;
            this.Explanation = message;
            this.TBID = tbId;
            this.Email = email;
            this.Type = type;
            // Most error types and InvitationReceived map to Poor. NormalError, AcceptanceReceived
            // and VerificationReceived map to Medium. ConfirmationReceived and unknown types map
            // to None.
            switch (type)
            {
                case NotificationType.AcceptanceErrorNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.AcceptanceReceivedNotif:
                    this.SecLevel = SecurityLevel.Medium;
                    break;
                case NotificationType.ConfirmationErrorNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.ConfirmationReceivedNotif:
                    this.SecLevel = SecurityLevel.None;
                    break;
                case NotificationType.FatalErrorNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.FileErrorNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.FolderErrorNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.InvitationErrorNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.InvitationReceivedNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.NormalErrorNotif:
                    this.SecLevel = SecurityLevel.Medium;
                    break;
                case NotificationType.VerificationErrorNotif:
                    this.SecLevel = SecurityLevel.Poor;
                    break;
                case NotificationType.VerificationReceivedNotif:
                    this.SecLevel = SecurityLevel.Medium;
                    break;
                default:
                    this.SecLevel = SecurityLevel.None;
                    break;
            }
        }

        /// <summary>
        /// Get/set the notification ID
        /// </summary>
        public long ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }
        /// <summary>
        /// Get/set the message
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Get/set the email address
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// Get the medium security level constant
        /// </summary>
        public SecurityLevel MediumLevel
        {
            // A fixed value that lets bindings compare against Medium without referring to the
            // enum.
            get 
            {
                return SecurityLevel.Medium;
            }
        } 
  
        /// <summary>
        /// Get/set the security level
        /// </summary>
        public SecurityLevel SecLevel
        {
            get
            {
                return _securityLevel;
            }
            set
            {
                _securityLevel = value;
                OnPropertyChanged("SecLevel");
            }
        }
        
        /// <summary>
        /// Get/set the source id
        /// </summary>
        public long SourceId
        {
            get
            {
                return _sourceId;
            }
            set
            {
                _sourceId = value;
                OnPropertyChanged("SourceId");
            }
        }

        /// <summary>
        /// Get/set the TB ID
        /// </summary>
        public long TBID
        {
            get
            {
                return _tbId;
            }
            set
            {
                _tbId = value;
                OnPropertyChanged("TBID");
            }
        }

        /// <summary>
        /// Get/set the notification type
        /// </summary>
        public NotificationType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }
    }
}
