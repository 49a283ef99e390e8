namespace Talsatia.Common
{
  /// <summary>
  /// IThread interface supports asynchronous execution methods
  /// </summary>
  public interface IThread
  {
    /// <summary>
    /// Only requests a stop; IsRunning can stay true until the work ends.
    /// </summary>
    void Cancel();
    bool IsRunning();
  }
}
