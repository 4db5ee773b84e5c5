using System;

namespace BriveRa.EventArgs
{
    /// <summary>
    ///     An object to hold and send exceptions to 
    /// </summary>
    public class ErrorMessageEventArgs : System.EventArgs
    {
        /// <summary>
        ///     Error Mesage
        /// </summary>
        public string Message { get; internal set; } = string.Empty;
    }
}
