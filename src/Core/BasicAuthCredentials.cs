/*
 * Login and password pair that the HTTP client builder sends as a Basic Authorization header.
 */
namespace SELBEVAN.Integration.JsonApiServices.Core
{
  public class BasicAuthCredentials
  {
    public BasicAuthCredentials(string login, string password)
    {
      Login = login;
      Password = password;
    }

    public string Login { get; set; }

    public string Password { get; set; }
  }
}
