namespace DORTALOR.Helpers
{
    /// <summary>
    /// One message of the news channel, as the main page lists it.
    /// </summary>
    public class DiscordMessage
    {
        public string Author { get; set; }

        public string Content { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
