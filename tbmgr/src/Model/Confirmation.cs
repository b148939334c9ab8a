/*
 * Holds an integer ID and a name. Each setter stores the value and then raises OnPropertyChanged
 * with that property's name, with no check for an unchanged value.
 */
using tbmgr.Common;

namespace tbmgr.Model
{
    public class Confirmation : NotifyBase
    {
        private int _ID;
        private string _name;

        public Confirmation(int id, string name)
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
