/*
 * Builds the UI model of a TB, either from a backend uiTBRepository wrapper or from a dBTB record,
 * and raises property-change events when its values are set. Both sources use the same
 * display-name rule: a non-blank alias replaces the name. Only the uiTBRepository constructor sets
 * the backend handle, ownership, owner name and invitation status; the others leave them at their
 * defaults. After construction, RefreshNotificationRepositoryForOwnTB derives a notification count
 * and severity from member statuses, IsMatch compares backend guids, and Update copies another
 * instance's core fields in through the notifying setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using tbmgcpp;
using tbmgr.Common;

namespace tbmgr.Model
{
    /// <summary>
    /// Model object that represents a TB at the UI
    /// </summary>
    public class TBRepository : NotifyBase
    {
        private long _id;
        private string _name;
        /// <summary>
        /// Holds the raw alias, while _name holds the display name: the alias when it is non-blank,
        /// otherwise the TB name.
        /// </summary>
        private string _alias;
        private string _description;
        private string _ownerName;
        private TBOwnership _ownership;
        private MemberStatus _invitationStatus;
        /// <summary>
        /// Cache for InvitationStatusstr; its getter rewrites it from InvitationStatus on every
        /// read.
        /// </summary>
        private string _invitationStatusstr;
        private int _numberOfMembers;
        private int _numberOfNotifications;
        private int _numberOfFolders;
        private List<MemberRepository> _colMembers;
        private List<FolderRepository> _colFolders;
        /// <summary>
        /// Set only by the uiTBRepository constructor and by Update, so an instance built from a
        /// dBTB keeps it null and IsMatch returns false for it.
        /// </summary>
        private uiTBRepository _uiTBRepoObject;
        private NotificationRepository.SecurityLevel _severity;

        public TBRepository()
        {
        }

        /// <summary>
        /// tbRepo and tbRepo.dbTb are dereferenced without checks, so both must be non-null or this
        /// throws NullReferenceException.
        /// </summary>
        public TBRepository(uiTBRepository tbRepo)
        {
            this._id = tbRepo.dbTb.tbId;
            // if alias is not empty then use that as the name. else use the name.
            this._alias = tbRepo.Alias;
            this._name = tbRepo.TBName;
            // Trimming means a whitespace-only alias such as "  " counts as empty, so the TB name
            // is kept.
            if (tbRepo.Alias != null && tbRepo.Alias.Trim() != String.Empty)
            {
                this._name = tbRepo.Alias;
            }

            this._description = tbRepo.dbTb.desc;
            this._ownership = tbRepo.isMine ? TBOwnership.TBOWNER_ME : TBOwnership.TBOWNER_OTHERS;
            this._ownerName = tbRepo.ownerName;
            this._severity = NotificationRepository.SecurityLevel.None;
            this._numberOfNotifications = 0;

            // Initiation, Creation and any unlisted backend status all map to Pending; only Stun,
            // Invitation, Verify and Confirmation get their own MemberStatus.
            switch (tbRepo.memberStatus)
            {
                case enMemberShipOrInvitationStatus.msoisInitiation:
                    this._invitationStatus = MemberStatus.Pending;
                    break;
                case enMemberShipOrInvitationStatus.msoisConfirmation:
                    this._invitationStatus = MemberStatus.Confirmed;
                    break;
                case enMemberShipOrInvitationStatus.msoisInvitation:
                    this._invitationStatus = MemberStatus.Invited;
                    break;
                case enMemberShipOrInvitationStatus.msoisStun:
                    this._invitationStatus = MemberStatus.Accepted;
                    break;
                case enMemberShipOrInvitationStatus.msoisVerify:
                    this._invitationStatus = MemberStatus.Verified;
                    break;
                case enMemberShipOrInvitationStatus.msoisCreation:
                    this._invitationStatus = MemberStatus.Pending;
                    break;
                default:
                    this._invitationStatus = MemberStatus.Pending;
                    break;
            }
            this._uiTBRepoObject = tbRepo;
        }

        /// <summary>
        /// Ownership, owner name, invitation status, member and folder counts, both lists and the
        /// backend handle keep their default values here.
        /// </summary>
        public TBRepository(dBTB tb)
        {
            this._id = tb.tbId;
            // if alias is not empty then use that as the name. else use the name.
            this._name = tb.name;
            if (tb.alias != null && tb.alias.Trim() != String.Empty)
            {
                this._name = tb.alias;
            }
            this._description = tb.desc;
            this._alias = tb.alias;

            this._severity = NotificationRepository.SecurityLevel.None;
            this._numberOfNotifications = 0;
        }

        /// <summary>
        /// Constructor with TB object from CPP
        /// </summary>
        /// <param name="tb"></param>
        public TBRepository(dBTB tb, List<MemberRepository> colMembers, List<FolderRepository> colFolders)
        {
            this._id = tb.tbId;
            // if alias is not empty then use that as the name. else use the name.
            this._name = tb.name;
            if (tb.alias != null && tb.alias.Trim() != String.Empty)
            {
                this._name = tb.alias;
            }
            this._description = tb.desc;
            this._alias = tb.alias;

            this._severity = NotificationRepository.SecurityLevel.None;
            this._numberOfNotifications = 0;

            // A null list leaves the collection null and its count at 0, so readers of Members or
            // Folders must handle null.
            this._numberOfMembers = 0;
            if (colMembers != null)
            {
                this._colMembers = colMembers;
                // The count is taken once here; adding to or removing from the list later does not
                // update NumberOfMembers.
                this._numberOfMembers = this._colMembers.Count;
            }

            this._numberOfFolders = 0;
            if (colFolders != null)
            {
                this._colFolders = colFolders;
                this._numberOfFolders = this._colFolders.Count;
            }
        }

        public long ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                OnPropertyChanged("ID");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            // Writing Name also overwrites _alias, so a later read of Alias returns the new
            // display name. No change event is raised for Alias.
            set
            {
                _name = value;
                // i am also setting alias here so that when user hits cancel, then, they will still see the old names.
                this._alias = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Get/set the alias.
        /// </summary>
        public string Alias
        {
            get { return _alias; }
            // Raises the change event under "Name", not "Alias", so bindings on Name refresh even
            // though _name is unchanged.
            set { _alias = value; OnPropertyChanged("Name"); }
        }

        public string OwnerName
        {
            get
            {
                return _ownerName;
            }
            set
            {
                _ownerName = value;
                OnPropertyChanged("OwnerName");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public TBOwnership Ownership
        {
            get
            {
                return _ownership;
            }
            set
            {
                _ownership = value;
                OnPropertyChanged("Ownership");
            }
        }

        public MemberStatus InvitationStatus
        {
            get
            {
                return _invitationStatus;
            }
            set
            {
                _invitationStatus = value;
                OnPropertyChanged("InvitationStatus");
            }
        }

        public string InvitationStatusstr
        {
            get
            {
                // Computed on each read from InvitationStatus, so a value assigned through the
                // setter lasts only until the next get. Unknown enum values read as "Pending".
                switch (InvitationStatus)
                {
                    case MemberStatus.Accepted:
                        {
                            _invitationStatusstr = "Accepted";
                        }
                        break;
                    case MemberStatus.Invited:
                        {
                            _invitationStatusstr = "Invited";
                        }
                        break;
                    case MemberStatus.Verified:
                        {
                            _invitationStatusstr = "Verified";
                        }
                        break;
                    case MemberStatus.Confirmed:
                        {
                            _invitationStatusstr = "Confirmed";
                        }
                        break;
                    case MemberStatus.Pending:
                        {
                            _invitationStatusstr = "Pending";
                        }
                        break;
                    default:
                        {
                            _invitationStatusstr = "Pending";
                        }
                        break;
                }
                return _invitationStatusstr;
            }
            set
            {
                _invitationStatusstr = value;
                OnPropertyChanged("InvitationStatusstr");
            }
        }

        public int NumberOfMembers
        {
            get
            {
                return _numberOfMembers;
            }
            set
            {
                _numberOfMembers = value;
                OnPropertyChanged("NumberOfMembers");
            }
        }

        public int NumberOfFolders
        {
            get
            {
                return _numberOfFolders;
            }
            set
            {
                _numberOfFolders = value;
                OnPropertyChanged("NumberOfFolders");
            }
        }

        public int NumberOfNotifications
        {
            get
            {
                return _numberOfNotifications;
            }
            set
            {
                _numberOfNotifications = value;
                OnPropertyChanged("NumberOfNotifications");
            }
        }

        public List<MemberRepository> Members
        {
            get { return _colMembers; }
            set { _colMembers = value; OnPropertyChanged("Members"); }
        }

        public List<FolderRepository> Folders
        {
            get { return _colFolders; }
            set { _colFolders = value; OnPropertyChanged("Folders"); }
        }

        /// <summary>
        /// Get the backend TB object
        /// </summary>
        public uiTBRepository BackendTBRepositoryObj
        {
            get { return _uiTBRepoObject; }
        }

        public NotificationRepository.SecurityLevel NotificationSeverity
        {
            get
            {
                return _severity;
            }
            set
            {
                _severity = value;
                OnPropertyChanged("NotificationSeverity");
            }
        }

        /// <summary>
        /// Iterate through the members and create notification repositories for each one based on what state that member is in
        /// </summary>
        /// <param name="members"></param>
        public void RefreshNotificationRepositoryForOwnTB(List<MemberRepository> members)
        {
            // Only the count is reset, not NotificationSeverity, so severity can only go up across
            // calls. Each member whose status is Accepted adds one notification. Severity becomes
            // Medium unless it is already Poor. For example, members Accepted, Invited and
            // Accepted give a count of 2, and a severity of None becomes Medium. A null members
            // list throws.
            this.NumberOfNotifications = 0;
            // iterate through members and update severity status and number of notifications
            foreach (var member in members)
            {
                switch (member.Status)
                {
                    case MemberStatus.Accepted:
                        // Each increment goes through the setter, so every Accepted member raises
                        // its own NumberOfNotifications change event.
                        this.NumberOfNotifications++;
                        if (this.NotificationSeverity != NotificationRepository.SecurityLevel.Poor)
                        {
                            this.NotificationSeverity = NotificationRepository.SecurityLevel.Medium;
                        }
                        break;
                    case MemberStatus.Invited:
                    case MemberStatus.Verified:
                    case MemberStatus.Confirmed:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Compare this repository with another backend object
        /// </summary>
        /// <param name="tbRepo"></param>
        /// <returns></returns>
        public bool IsMatch(uiTBRepository tbRepo)
        {
            bool match = false;
            // Both sides must have a backend object with a dbTb. An instance created from a dBTB
            // has no backend object, so it never matches.
            if (tbRepo != null && tbRepo.dbTb != null && this._uiTBRepoObject != null && this._uiTBRepoObject.dbTb != null)
            {
                // Identity is decided only by the backend guid, not by ID or name. A null guid on
                // this side never matches, even when the other guid is also null.
                if (this._uiTBRepoObject.dbTb.guid != null && this._uiTBRepoObject.dbTb.guid.Equals(tbRepo.dbTb.guid))
                {
                    match = true;
                }
            }
            return match;
        }

        /// <summary>
        /// Update this TB repository with the new values from the new TB repository
        /// </summary>
        /// <param name="tbRepo"></param>
        public void Update(TBRepository tbRepo)
        {
            // Values go through the setters so bindings are notified. Assigning Name also replaces
            // Alias with the other instance's display name.
            this.ID = tbRepo.ID;
            this.Name = tbRepo.Name;
            this.Description = tbRepo.Description;
            this.Ownership = tbRepo.Ownership;
            this.OwnerName = tbRepo.OwnerName;
            this.InvitationStatus = tbRepo.InvitationStatus;
            // The backend handle is assigned to the field directly, with no change event. Counts,
            // collections, alias and severity are not copied.
            this._uiTBRepoObject = tbRepo.BackendTBRepositoryObj;
        }
    }
}
