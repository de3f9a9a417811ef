/*
 * Chooses whether the Subscribe and Resubscribe overloads that return preprocess errors stop at
 * the first error or report each one.
 */
namespace Talrotrolp.Bravelor
{
    public enum SubscriptionPreprocessMode
    {
        FailOnFirstError,
        ReturnIndividualErrors
    }
}
