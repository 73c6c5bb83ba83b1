// Stand-in for the Windows SDK projection's Windows.Foundation types that BLEServer uses.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// Requests complete at once here, so there is nothing to wait for on Dispose.
    /// </summary>
    public sealed class Deferral : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
