/*
 * Fingerprint login failures as Error types. Each ToString returns a text key: the four fixed
 * failures share "authentication_error", while AuthenticationHelp returns the message it was
 * given.
 */
using Core.Domain.Errors;

namespace QuaroLix.Droid.Login;

public class BadPadding : Error
{
    private const string _Key = "authentication_error";
    
    public override string ToString()
    {
        return _Key;
    }
}
public class IllegalBlockSize : Error
{
    private const string _Key = "authentication_error";
    
    public override string ToString()
    {
        return _Key;
    }
}
public class AuthenticationError : Error
{
    private const string _Key = "authentication_error";
    
    public override string ToString()
    {
        return _Key;
    }
}
public class AuthenticationFailed : Error
{
    private const string _Key = "authentication_error";
    
    public override string ToString()
    {
        return _Key;
    }
}
public class AuthenticationHelp : Error
{
    /// <summary>
    /// The help text passed in is returned as is by ToString, instead of a fixed key.
    /// </summary>
    public string Error { get; }
    
    public AuthenticationHelp(string error)
    {
        Error = error;
    }

    public override string ToString()
    {
        return Error;
    }
}
