namespace Renlaza.AVS.Communication.Console
{
    /// <summary>
    /// Represents the call back that is invoked when a client connection is available.
    /// </summary>
    /// <param name="sender">Represents who sends the call back.</param>
    /// <param name="args">Represents the result of an async connection received form Servers Socketasync event.</param>
    /// <permission cref="T:System.Security.PermissionSet">Private</permission>
    public delegate void SecureConnectionResultsCallback(object sender, SecureConnectionResults args);
}
