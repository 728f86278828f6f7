using System;
using QlClr.GenPwd;


namespace SpgAsm
{
  /// <summary>
  /// The generator's types that the Passwords page shares.
  /// </summary>
  public static class SpgSelector
  {
    /// <summary>
    /// One generated password, as the Passwords page lists it.
    /// </summary>
    public class PasswordInfo
    {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="record">The user's record of the password.</param>
      public PasswordInfo(GeneratedPassword record)
      {
        _record = record;
      }


      /// <summary>
      /// Gets the user's record of the password.
      /// </summary>
      public GeneratedPassword Record
      {
        get { return _record; }
      }
      private GeneratedPassword _record;


      /// <summary>
      /// Gets the password's name.
      /// </summary>
      public string Name
      {
        get { return _record.Name; }
      }


      /// <summary>
      /// Gets the password.
      /// </summary>
      public string Password
      {
        get { return _record.Password; }
      }


      /// <summary>
      /// Gets the date and time the password was made.
      /// </summary>
      public DateTime DateTime
      {
        get { return _record.Created; }
      }


      /// <summary>
      /// Gets the password's web site.
      /// </summary>
      public string WebSite
      {
        get { return _record.WebSite; }
      }
    }
  }
}
