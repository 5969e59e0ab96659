/*
 * Plain data holder for an HTTP error's response type, status code and message; the parameterless
 * constructor leaves them null and zero.
 */
namespace prinoRa.calnoLio
{
    internal class HttpError
    {
        public string Message { get; set; }
        public string ResponseType { get; set; }
        public int Status { get; set; }

        public HttpError()
        { }
        public HttpError(string _responseType,int _status, string _message)
        {
            this.ResponseType = _responseType;
            this.Status = _status;
            this.Message = _message;
            
        }
    }
}
