namespace DrabeRia.Libs {
    using System;

    /// <summary>
    /// An error of the library that its caller is told about.
    /// </summary>
    public class ClientApplicationException : Exception {
        public ClientApplicationException(string message) : base(message) {
        }

        public ClientApplicationException(string message, Exception inner) : base(message, inner) {
        }
    }
}
