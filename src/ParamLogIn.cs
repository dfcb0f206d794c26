/// <summary>
/// The login parameters; with reset set the login also carries a password reset.
/// </summary>
[System.Serializable]
public class ParamLogIn
{
    public string username;
    public string password;
    public bool reset;
    public string token;
    public string newpassword;
}
