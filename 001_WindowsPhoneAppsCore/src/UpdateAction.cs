/*
 * Actions an update response can carry; JSON stores them as integers 0 to 3.
 */
namespace Windows.Phone.Apps.Core
{
  public enum UpdateAction
  {
    None = 0,
    Hint,
    Alert,
    Block
  }
}
