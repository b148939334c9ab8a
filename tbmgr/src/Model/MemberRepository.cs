using System;
using System.Collections.Generic;
using System.Linq;
using tbmgcpp;
using tbmgr.Common;

namespace tbmgr.Model
{
    /// <summary>
    /// Model object that represents a TB member at the UI
    /// </summary>
    public class MemberRepository : NotifyBase
    {
        private long _tbId;
        private TBOwnership _ownership;
        private long _memberId;
        private string _name;
        private string _emailAddress;
        private string _nameemail;
        private bool _isDistributionGroup;
        private MemberStatus _status;
        private string _statusstr;
        private int _numberOfNotifications;
        private NotificationRepository.SecurityLevel _severity;
        private List<TBRepository> _colTBs;
        /// <summary>
        /// Logic UI object that wraps uiTBmember - related to TIBCO logic
        /// </summary>
        private uiTBMemberRepository _uimember;

        /// <summary>
        /// Constructor
        /// </summary>
        public MemberRepository()
        {
        }

        /// <summary>
        /// Constructor with TIBCO backend object
        /// </summary>
        /// <param name="member"></param>
        public MemberRepository(uiTBMember member)
        {
            // Starts empty so the address is never null, even when the member is null or has no
            // channels.
            this._emailAddress = "";
            if (member != null)
            {
                this._tbId = member.tbId;
                this._ownership = (TBOwnership)member.ownership;
                this._name = member.name;
                this._status = (MemberStatus)member.status;

                // A non-blank alias wins over the backend name; an alias of only spaces is ignored
                // and the name stays.
                if (member.alias != null && member.alias.Trim() != "")
                {
                    this._name = member.alias;
                }

                // Only the first channel's address is used. A null channels array leaves the
                // address empty, as in the repository-wrapper constructor.
                if (member.channels != null && member.channels.Length > 0)
                {
                    this._emailAddress = member.channels[0].address;
                }
            }

            // This constructor never keeps a backend wrapper, so UITbMember stays null and IsMatch
            // can only compare on EmailAddress.
            this._uimember = null;
        }

        /// <summary>
        /// Constructor with TIBCO backend object (wraps uiTBMember with repository operations)
        /// </summary>
        /// <param name="member"></param>
        public MemberRepository(uiTBMemberRepository member)
        {
            this._numberOfNotifications = 0; // default.

            // With a null wrapper the object keeps its defaults: zero IDs, null name and email,
            // and the first MemberStatus value.
            if (member == null)
            {
                return;
            }

            this._tbId = member.tbId;
            // A non-null alias that is empty or whitespace falls back to UserName, the same as a
            // null alias.
            if (member.uimember != null && member.uimember.alias != null)
            {
                this._name = string.IsNullOrWhiteSpace(member.uimember.alias) ? member.UserName : member.uimember.alias ;
            }
            else
            {
                this._name = member.UserName; // just username.
            }
            // Several backend states share one UI status: Confirmation and Initiation both show as
            // Confirmed, and Creation or any unknown state shows as Pending.
            switch (member.memberStatus)
            {
                case enMemberShipOrInvitationStatus.msoisStun:
                    this._status = MemberStatus.Accepted;
                    break;
                case enMemberShipOrInvitationStatus.msoisInvitation:
                    this._status = MemberStatus.Invited;
                    break;
                case enMemberShipOrInvitationStatus.msoisVerify:
                    this._status = MemberStatus.Verified;
                    break;
                case enMemberShipOrInvitationStatus.msoisConfirmation:
                    this._status = MemberStatus.Confirmed;
                    break;
                case enMemberShipOrInvitationStatus.msoisInitiation:
                    this._status = MemberStatus.Confirmed;
                    break;
                case enMemberShipOrInvitationStatus.msoisCreation:
                    this._status = MemberStatus.Pending;
                    break;
                default:
                    this._status = MemberStatus.Pending;
                    break;
            }

            // Reset before the lookups so the exchange-info fallback below can test for an empty
            // string.
            this._emailAddress = "";
            // retrieve email address(es) here from the uimember property
            if (member.uimember != null && member.uimember.channels != null)
            {
                if (member.uimember.channels.Length > 0)
                {
                    this._emailAddress = member.uimember.channels[0].address;
                }
                else
                {
                    this._emailAddress = "";
                }
            }

            // if no emails are found, then use the exchange info (i.e. no user email address)
            if (_emailAddress == "" && member.exchangeInfo != null && member.exchangeInfo.invitee != null && member.exchangeInfo.invitee.channels != null)
            {
                if (member.exchangeInfo.invitee.channels.Length > 0)
                {
                    this._emailAddress = member.exchangeInfo.invitee.channels[0].address;
                }
                else
                {
                    this._emailAddress = "";
                }
            }

            this._uimember = member;
            // MemberID is left at zero when the wrapper carries no inner member.
            if (_uimember != null && _uimember.uimember != null)
            {
                _memberId = _uimember.uimember.memberId;
            }
        }

        /// <summary>
        /// ID of the TB that this member belongs to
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
        /// ID of the member
        /// </summary>
        public long MemberID
        {
            get
            {
                return _memberId;
            }
            set
            {
                _memberId = value;
                OnPropertyChanged("MemberID");
            }
        }

        /// <summary>
        /// Name of the member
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
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Email address of the member
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        public string NameEmail
        {
            get
            {
                // Rebuilt from Name and EmailAddress on every read, so a value given through the
                // setter is overwritten. For example, Name "Ann" and email "a@x" give "<Ann>"
                // followed by "a@x" on the next line.
                _nameemail = "<" + Name + ">\n" + EmailAddress;
                return _nameemail;
            }
            set
            {
                _nameemail = value;
                OnPropertyChanged("NameEmail");
            }
        }

        /// <summary>
        /// The setter raises no change event, so bound UI does not refresh when this flag changes.
        /// </summary>
        public bool IsDistributionGroup
        {
            get
            {
                return _isDistributionGroup;
            }
            set
            {
                _isDistributionGroup = value;
            }
        }

        /// <summary>
        /// Determines whether the member is invited, accepted, or verified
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
                OnPropertyChanged("Status");
            }
        }

        public string StatusStr
        {
            get
            {
                // Computed from Status on every read. A value given through the setter is returned
                // only until the next read.
                switch (Status)
                {
                    case MemberStatus.Accepted:
                        {
                            _statusstr = "Accepted";
                        }
                        break;
                    case MemberStatus.Invited:
                        {
                            _statusstr = "Invited";
                        }
                        break;
                    case MemberStatus.Verified:
                        {
                            _statusstr = "Verified";
                        }
                        break;
                    case MemberStatus.Confirmed:
                        {
                            _statusstr = "Confirmed";
                        }
                        break;
                    case MemberStatus.Pending:
                        {
                            _statusstr = "Pending";
                        }
                        break;
                    default:
                        {
                            _statusstr = "Pending";
                        }
                        break;
                }
                return _statusstr;
            }
            set
            {
                _statusstr = value;
                OnPropertyChanged("StatusStr");
            }
        }

        /// <summary>
        /// Get or set the number of notifications that require action on this member
        /// </summary>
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

        /// <summary>
        /// Current severity level of the containing TB
        /// </summary>
        public NotificationRepository.SecurityLevel NotificationSeverity
        {
            get
            {
                return _severity;
            }
            set
            {
                _severity = value;
                // The event names "Severity", not the property name "NotificationSeverity", so
                // bindings on NotificationSeverity are not notified.
                OnPropertyChanged("Severity");
            }
        }

        /// <summary>
        /// A list of TB-Repo objects that represent the TBs that this user member belongs to
        /// </summary>
        public List<TBRepository> TBs
        {
            get { return _colTBs; }
            set { _colTBs = value; OnPropertyChanged("TBs"); }
        }

        /// <summary>
        /// Handle to the TIBCO backend object
        /// </summary>
        public uiTBMemberRepository UITbMember
        {
            get { return _uimember; }
        }

        /// <summary>
        /// Updates the member data fields with the new ones passed in
        /// </summary>
        /// <param name="memberRepo"></param>
        public void Update(MemberRepository memberRepo)
        {
            // TBID, email and member ID are set through their fields, so no change events fire for
            // them, while Name, Status and NameEmail do raise events.
            this._tbId = memberRepo.TBID;
            this.Name = memberRepo.Name;
            this.Status = memberRepo.Status;
            this._uimember = memberRepo.UITbMember;
            this._emailAddress = memberRepo.EmailAddress;

            this._memberId = memberRepo.MemberID;
            this.NameEmail = "<" + this.Name + ">\n" + memberRepo.EmailAddress;
        }

        /// <summary>
        /// Compare this member's UITbMember object to the UITbMember object passed in
        /// </summary>
        /// <param name="tbMemberRepo">TIBCO backend wrapper for TB Member</param>
        /// <returns>True if the objects are identical at the backend, False otherwise</returns>
        public bool IsMatch(uiTBMemberRepository tbMemberRepo)
        {
            // A match needs the same TB ID and a non-empty address from the other wrapper. Either
            // this object's EmailAddress or the first channel of its own backend member may equal
            // it.
            bool match = false;
            if (tbMemberRepo != null)
            {
                string email = "";
                // Each link of the chain is checked for null, so a partial backend object gives an
                // empty address instead of throwing.
                if (tbMemberRepo.uimember != null && tbMemberRepo.uimember.channels != null && tbMemberRepo.uimember.channels.Length > 0 && tbMemberRepo.uimember.channels[0] != null && tbMemberRepo.uimember.channels[0].address != null)
                {
                    email = tbMemberRepo.uimember.channels[0].address;
                }

                // nothing found in the UI member.  try the exchange info  - i.e. external sfb id
                if (email == "" && tbMemberRepo.exchangeInfo != null && tbMemberRepo.exchangeInfo.invitee != null && tbMemberRepo.exchangeInfo.invitee.channels != null && tbMemberRepo.exchangeInfo.invitee.channels.Length > 0 && tbMemberRepo.exchangeInfo.invitee.channels[0] != null && tbMemberRepo.exchangeInfo.invitee.channels[0].address != null)
                {
                    email = tbMemberRepo.exchangeInfo.invitee.channels[0].address;
                }

                // Comparing an empty address is skipped, so two members without any email never
                // match.
                if (email != "" && this.TBID == tbMemberRepo.tbId)
                {
                    // This is an ordinal, case-sensitive comparison, so addresses that differ only
                    // in letter case do not match.
                    if (string.Equals(this.EmailAddress, email))
                    {
                        match = true;
                    }
                    else
                    {
                        if (this._uimember != null && this._uimember.uimember != null && this._uimember.uimember.channels != null && this._uimember.uimember.channels.Length > 0 && this._uimember.uimember.channels[0] != null && this._uimember.uimember.channels[0].address != null && this._uimember.uimember.channels[0].address.Equals(email))
                        {
                            match = true;
                        }
                        else
                        {
                            match = false;
                        }
                    }
                }
            }
            return match;
        }
    }
}
