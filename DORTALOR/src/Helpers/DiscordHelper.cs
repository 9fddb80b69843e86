/*
 * Reads the news channel of the Discord server for the main page through a Discord.Net bot
 * client. The bot token and the channel id come from the environment variables
 * DORTALOR_DISCORD_TOKEN and DORTALOR_DISCORD_CHANNEL; without them the helper logs that and
 * stays idle. The latest messages are handed, oldest first, to the update callback when the
 * client is ready, when a message arrives in the channel and on FetchMessagesAsync.
 */
using Discord;
using Discord.WebSocket;

namespace DORTALOR.Helpers
{
    public class DiscordHelper
    {
        private const int MessageCount = 50;

        private readonly DiscordSocketClient _client;
        private readonly Action<List<DiscordMessage>> _updateMessages;
        private readonly Action<string> _logMessage;
        private readonly string _token = Environment.GetEnvironmentVariable("DORTALOR_DISCORD_TOKEN");
        private readonly ulong _channelId;

        public DiscordHelper(Action<List<DiscordMessage>> updateMessages, Action<string> logMessage)
        {
            _updateMessages = updateMessages;
            _logMessage = logMessage;
            ulong.TryParse(Environment.GetEnvironmentVariable("DORTALOR_DISCORD_CHANNEL"), out _channelId);

            _client = new DiscordSocketClient(new DiscordSocketConfig
            {
                GatewayIntents = GatewayIntents.Guilds | GatewayIntents.GuildMessages | GatewayIntents.MessageContent
            });
            _client.Log += message =>
            {
                _logMessage(message.ToString());
                return Task.CompletedTask;
            };
            _client.Ready += FetchMessagesAsync;
            _client.MessageReceived += message => message.Channel.Id == _channelId ? FetchMessagesAsync() : Task.CompletedTask;
        }

        public async Task StartBotAsync()
        {
            if (string.IsNullOrEmpty(_token) || _channelId == 0)
            {
                _logMessage("Discord news off: DORTALOR_DISCORD_TOKEN or DORTALOR_DISCORD_CHANNEL is not set.");
                return;
            }

            try
            {
                await _client.LoginAsync(TokenType.Bot, _token);
                await _client.StartAsync();
            }
            catch (Exception ex)
            {
                _logMessage("Discord login failed: " + ex.Message);
            }
        }

        public async Task FetchMessagesAsync()
        {
            if (_client.GetChannel(_channelId) is not IMessageChannel channel)
                return;

            var messages = await channel.GetMessagesAsync(MessageCount).FlattenAsync();
            _updateMessages(messages.OrderBy(m => m.Timestamp)
                .Select(m => new DiscordMessage { Author = m.Author.Username, Content = m.Content, Timestamp = m.Timestamp.LocalDateTime })
                .ToList());
        }
    }
}
