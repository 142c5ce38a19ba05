/*
 * Error payload with a Code, a Message and an Innererror holding request details.
 */
namespace SelveVik.ActiveDirectory.Exceptions
{
    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public Innererror InnerError { get; set; }
    }
}
