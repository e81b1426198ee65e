namespace DrabeRia.Libs {
    using System;
    using System.Text;

    public static class ExceptionInfo {
        /// <summary>
        /// The exception's message followed by those of its inner exceptions.
        /// </summary>
        public static string GetExceptionMessage(Exception exception) {
            StringBuilder message = new StringBuilder(exception.Message);
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException) {
                message.Append(" ---> ").Append(inner.Message);
            }
            return message.ToString();
        }
    }
}
