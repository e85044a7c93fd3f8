namespace MelriTo
{
    /// <summary>
    /// Both fields start null; the constructor assigns nothing.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Initializes a new instance of the Response class.
        /// </summary>
        public Response()
        {
        }

        public string res;
        public string data;
    }
}
