// Stand-in for the bot store's outside servers: the store API (sign-in, catalogue, add-on files,
// keys, trials, orders, payments) and the update file host. It listens on 127.0.0.1 only; the
// launcher reaches it when DORTALOR_STUB_URL names it (see README).
namespace StoreServer;

public static class StubServer
{
    /// <summary>Builds the stand-in; pass "--urls http://127.0.0.1:port".</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        StoreApi.Map(app);
        FileHost.Map(app);
        return app;
    }

    public static void Main(string[] args) => Create(args).Run();
}
