/*
 * An order request the store refused, with its error code.
 */
namespace DORTALOR.Core.Exceptions
{
    public class OrderException : Exception
    {
        public int ErrorCode { get; }

        public OrderException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
