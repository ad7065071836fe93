/*
 * Joins an exception's message with those of its inner exceptions, separated by spaces.
 */
using System;
using System.Text;

namespace SyncCCM.Extensions
{
    public static class ExceptionExtensions
    {
        public static string GetAllMessages(this Exception e)
        {
            if (e.InnerException == null)
            {
                return e.Message;
            }

            var builder = new StringBuilder(e.Message);
            while (e.InnerException != null)
            {
                // Only adjacent duplicates are dropped: messages A, A, B give "A B", while A, B, A
                // give "A B A".
                if (e.Message != e.InnerException.Message)
                {
                    builder.Append(' ');
                    builder.Append(e.InnerException.Message);
                }

                e = e.InnerException;
            }

            return builder.ToString();
        }
    }
}
