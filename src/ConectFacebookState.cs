/// <summary>
/// Progress of a social sign-in, as the connect panels show it.
/// </summary>
public enum ConectFacebookState
{
    Connecting, Success, Failed
}
