/*
 * Inner error details: a request id and a date, both kept as strings.
 */
namespace SelveVik.ActiveDirectory.Exceptions
{
    public class Innererror
    {
        public string RequestId { get; set; }
        public string Date { get; set; }
    }
}
