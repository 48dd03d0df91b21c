using System;
using System.Collections.Generic;

namespace PriraVik.Client.Common
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The message of the exception and of each inner exception, one to a line.
        /// </summary>
        public static string FormattedException(Exception e)
        {
            var messages = new List<string>();
            for (var inner = e; inner != null; inner = inner.InnerException)
            {
                messages.Add(inner.Message);
            }
            return string.Join(Environment.NewLine, messages);
        }
    }
}
