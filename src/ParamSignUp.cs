/// <summary>
/// The registerDevice, registerUser and updateRegistration parameters.
/// </summary>
[System.Serializable]
public class ParamSignUp
{
    public string username;
    public string email;
    public string password;
}
