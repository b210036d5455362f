namespace CydeRex.Lib
{
    /// <summary>
    /// A form that takes the scanner's reads. While a scan that the form triggered runs, its
    /// KeyDown handling is unhooked.
    /// </summary>
    public interface IDecoding
    {
        void OnDecode(DecodeEventArgs args);
        void HookKeyDown();
        void UnhookKeyDown();
    }
}
