/*
 * Exception subclass that adds no members of its own; each of its four constructors passes its
 * arguments straight to the matching Exception constructor, the protected one taking serialized
 * data.
 */
namespace Welmeno.CardManager
{
    public class UserCancelledOperationException : Exception
    {
        public UserCancelledOperationException()
        {
        }

        public UserCancelledOperationException(string message)
            : base(message)
        {
        }

        public UserCancelledOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UserCancelledOperationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
