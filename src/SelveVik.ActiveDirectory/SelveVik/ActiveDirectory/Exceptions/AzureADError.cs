/*
 * Top-level wrapper whose Error holds the code, message and inner details.
 */
namespace SelveVik.ActiveDirectory.Exceptions
{
    public class AzureADError
    {
        public Error Error { get; set; }
    }
}
