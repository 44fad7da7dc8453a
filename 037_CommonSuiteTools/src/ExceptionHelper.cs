using System;
using System.Text;

namespace Common.SuiteTools
{
    public static class ExceptionHelper
    {
        /// <summary>The messages of the exception and all its inner exceptions, joined by the separator</summary>
        public static string GetFullMessage(this Exception e, string separator = "\n")
        {
            var text = new StringBuilder();
            for (var x = e; x != null; x = x.InnerException)
            {
                if (text.Length > 0)
                    text.Append(separator);
                text.Append(x.Message);
            }
            return text.ToString();
        }
    }
}
