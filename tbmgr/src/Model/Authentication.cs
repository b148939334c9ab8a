/*
 * Pairs an integer ID with a name. Each setter stores the value and calls OnPropertyChanged with
 * the property's name, even when the new value equals the old one.
 */
using tbmgr.Common;

namespace tbmgr.Model
{
    public class Authentication : NotifyBase
    {
        private int _ID;
        private string _name;

        public Authentication(int id, string name)
        {
            _ID = id;
            _name = name;
        }

        public int ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                this.OnPropertyChanged("ID");
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.OnPropertyChanged("Name");
            }
        }
    }
}
