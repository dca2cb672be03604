/*
 * Two plain data holders: CustomError carries one error message, and Credential pairs an email
 * with a password and can also be built empty and filled through its setters.
 */
using Newtonsoft.Json;

namespace OMN2.Models
{
  public class CustomError
  {
    string error;
    public CustomError (string error)
    {
      this.error = error;
    }

    public string Error
    {
      get{return error;}
      set{error=value;}
    }
  }

  public class Credential
  {

    public Credential()
    {

    }

    public Credential(string email,string password)
    {
      Email=email;
      Password=password;
    }

    public string Email { get; set; }
    public string Password { get; set; }

  }
}
