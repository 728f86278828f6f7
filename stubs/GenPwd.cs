// Stand-in for the control-center host's generated-password records (assembly ctlcntrv), which
// can't be had here.
using System;
using System.Collections.Generic;


namespace QlClr.GenPwd
{
  /// <summary>
  /// A password that the user generated.
  /// </summary>
  public class GeneratedPassword
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public GeneratedPassword(string name, string password, string webSite, DateTime created)
    {
      Name = name;
      Password = password;
      WebSite = webSite;
      Created = created;
    }

    public string Name { get; private set; }
    public string Password { get; private set; }
    public string WebSite { get; private set; }
    public DateTime Created { get; private set; }

    /// <summary>
    /// Whether the password has a web site.
    /// </summary>
    public bool HasWebSite
    {
      get { return !string.IsNullOrEmpty(WebSite); }
    }
  }


  /// <summary>
  /// The identified user.
  /// </summary>
  public class User
  {
    /// <summary>
    /// The passwords that the user generated.
    /// </summary>
    public List<GeneratedPassword> GeneratedPasswords
    {
      get { return _generatedPasswords; }
    }
    private List<GeneratedPassword> _generatedPasswords = new List<GeneratedPassword>();


    /// <summary>
    /// Removes a generated password from the user's list.
    /// </summary>
    /// <param name="record"></param>
    public void DeleteGeneratedPassword(GeneratedPassword record)
    {
      _generatedPasswords.Remove(record);
    }
  }
}
