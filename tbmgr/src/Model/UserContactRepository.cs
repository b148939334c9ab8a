using System;
using tbmgcpp;

namespace tbmgr.Model
{
    /// <summary>
    /// Model object that contains information for a user contact
    /// </summary>
    public class UserContactRepository
    {
        /// <summary>
        /// This class does not use NotifyBase, so none of these properties raise change events.
        /// </summary>
        private string _name;
        private string _email;
        private string _invitation_date;
        private MemberStatus _status;
        private bool _isSelected;
        private long _id;
        private long _userId;
        private string _isEnableDeleteContact;

        /// <summary>
        /// Constructor
        /// </summary>
        public UserContactRepository()
        {
        }

        /// <summary>
        /// Constructor with TIBCO backend object
        /// </summary>
        /// <param name="contact"></param>
        public UserContactRepository(uiUserContact contact)
        {
            this._name = contact.name;

            if (contact.alias != null && contact.alias.Trim() != String.Empty)
            {
                this._name = contact.alias;
            }
            this._invitation_date = contact.invitation_date;
            this._status = (MemberStatus)contact.status;
            this._id = contact.userContactId;
            this._userId = contact.userId;
            // A null channels array throws here, and so does a null contact.
            var count = contact.channels.Length;
            if (count > 0)
            {
                // the latest email address is at the end, so access it through reverse.
                this._email = contact.channels[count-1].address;
            }
        }

        /// <summary>
        /// Get/set name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Get/set date of invitation
        /// </summary>
        public string InvitationDate
        {
            get
            {
                return _invitation_date;
            }
            set
            {
                _invitation_date = value;
            }
        }

        /// <summary>
        /// Get/set member status
        /// </summary>
        public MemberStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Get/set whether this member is selected or not
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }

        /// <summary>
        /// Get/set ID
        /// </summary>
        public long ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Get/set user ID
        /// </summary>
        public long UserID
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }
       
        /// <summary>
        /// Get/set email address
        /// </summary>
        public string Email
        {
            get { return _email; } 
            set { _email = value; } 
        }

        /// <summary>
        /// Determine if a member can be deleted (TB Owner is only allowed to delete pending, invitiation, and accepted members)
        /// </summary>
        public string IsEnableDeleteContact
        {
            // Stored as a string rather than a bool, and only set from outside this class.
            get { return _isEnableDeleteContact; } 
            set { _isEnableDeleteContact = value; } 
        }
    }
}
