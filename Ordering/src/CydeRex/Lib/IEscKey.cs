namespace CydeRex.Lib
{
    /// <summary>
    /// A form that acts on the Esc key. Dialogs delivers the key to the form that is shown.
    /// </summary>
    public interface IEscKey
    {
        void HandleEscKey();
    }
}
