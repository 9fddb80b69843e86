// Stand-in for SuperSocket 2, written from the callers: commands chosen by the package key.
using System.Reflection;
using SuperSocket.Server.Abstractions;

namespace SuperSocket.Command
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandAttribute : Attribute
    {
        public string Key { get; set; }
    }

    public interface IAsyncCommand<TPackageInfo>
    {
        ValueTask ExecuteAsync(IAppSession session, TPackageInfo package, CancellationToken cancellationToken);
    }

    /// <summary>Maps each command's key (its Command attribute, else its class name) to its type.</summary>
    public class CommandOptions
    {
        public Dictionary<string, Type> Commands { get; } = new();

        public void AddCommand<TCommand>()
        {
            Commands[typeof(TCommand).GetCustomAttribute<CommandAttribute>()?.Key ?? typeof(TCommand).Name] = typeof(TCommand);
        }
    }
}
