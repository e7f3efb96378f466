/*
 * Holds a client certificate's file path and password; the parameterless constructor leaves both
 * null for later assignment.
 */
namespace SELBEVAN.Integration.JsonApiServices.Core
{
  public class ClientCertificateInfo
  {
    public ClientCertificateInfo()
    {
    }

    public ClientCertificateInfo(string file, string password)
    {
      File = file;
      Password = password;
    }

    public string File { get; set; }

    public string Password { get; set; }
  }
}
