using System.Collections.ObjectModel;


namespace SpgAsm
{
  /// <summary>
  /// A list of passwords that tells its views when entries come and go.
  /// </summary>
  public class PasswordsData : ObservableCollection<SpgSelector.PasswordInfo>
  {
  }
}
