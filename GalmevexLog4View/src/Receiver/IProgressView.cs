namespace Galmevex.Log4View.Receiver
{
    /// <summary>
    /// The host's progress display, which receivers use while they read.
    /// </summary>
    public interface IProgressView
    {
        void ShowProgressBar(string text);
        void UpdateProgress(int step, int steps, double fraction);
    }
}
