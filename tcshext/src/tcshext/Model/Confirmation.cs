/*
 * Holds a confirmation's integer ID and name, set through the constructor. Each property setter
 * raises OnPropertyChanged with the property's name after every assignment, even when the value is
 * unchanged.
 */
using System;
using tcshext.Common;

namespace tcshext.Model
{
    public class Confirmation : NotifyBase
    {
        private Int32 _ID;
        private String _name;

        public Confirmation(Int32 id, String name)
        {
            _ID = id;
            _name = name;
        }

        public Int32 ID
        {
            get { return _ID; }
            set { _ID = value; OnPropertyChanged("ID"); }
        }
        public String Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }
    }
}
