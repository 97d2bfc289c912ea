/*
 * Declares event-sending callbacks: an attempt with data, a send to a url, and success or failure
 * outcomes.
 */
namespace Evvezo.ACM
{
    public interface TestEvent
    {
        void TryFireEvent(string data);

        void DoFireEvent(string url, string data);

        void FireEventSuccess(string url, string data, string response);

        void FireEventFailed(string url, string data, string error);
    }
}
