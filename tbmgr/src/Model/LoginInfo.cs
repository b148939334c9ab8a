/*
 * A plain holder for a name and email address, set in the constructor and freely reassignable
 * afterwards.
 */
namespace tbmgr.Model
{
    public class LoginInfo
    {
            
        public LoginInfo(string name, string emailAddress)
        {
            Name = name;
            EmailAddress = emailAddress;
        }

        public string EmailAddress { get; set; }

        public string Name { get; set; }
    }
}
