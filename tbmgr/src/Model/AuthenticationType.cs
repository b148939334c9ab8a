namespace tbmgr.Model
{
    /// <summary>
    /// Values of the stored authentication setting (SetAuthenticationSetting): 1 asks for the
    /// Windows password.
    /// </summary>
    public enum AuthenticationType
    {
        AUTHENTICATION_NONE = 0,
        AUTHENTICATION_PASSWORD = 1
    }
}
