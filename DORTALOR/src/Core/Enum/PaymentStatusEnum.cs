/*
 * States of a payment: pending, completed, cancelled, expired, or a failed link or refund.
 */
namespace DORTALOR.Core.Enum
{
    public enum PaymentStatusEnum
    {
        PAYMENT_PENDING,
        PAYMENT_COMPLETED,
        PAYMENT_CANCELED,
        PAYMENT_EXPIRED,
        PAYMENT_LINK_FAILED,
        PAYMENT_REFUND_FAILED,
        PAYMENT_REFUND_CANCELED
    }
}
