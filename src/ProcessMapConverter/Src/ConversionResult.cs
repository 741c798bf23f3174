/*
 * Carries the outcome of converting one file: whether it succeeded, and the message Program prints
 * for it.
 */
namespace ProcessMapConverter
{
    /// <summary>
    /// Conversion result.
    /// </summary>
    public class ConversionResult
    {
        public ConversionResult(bool successful, string message)
        {
            Successful = successful;
            Message = message;
        }

        public bool Successful;
        public string Message;
    }
}
