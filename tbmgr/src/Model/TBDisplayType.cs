using tbmgr.Common;

namespace tbmgr.Model
{
    /// <summary>
    /// Model to display different TB repositories (owned vs. memberships) in the search control
    /// </summary>
    public class TBDisplayType : NotifyBase
    {
        /// <summary>
        /// The constructor sets the fields directly, so building the object raises no change
        /// events.
        /// </summary>
        private int _ID;
        private string _name;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public TBDisplayType(int id, string name)
        {
            _ID = id;
            _name = name;
        }

        /// <summary>
        /// Get/set the ID
        /// </summary>
        public int ID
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
        /// Get/set the name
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
        
    }
}
